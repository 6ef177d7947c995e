#!/bin/bash
# Stand-in for the EBS-50 system scripts of the system settings (SystemController): every script name
# is a link to this file, which acts by the name it was called with. It changes nothing on this machine:
# it appends "name args" to state/calls and keeps the settings in files under state/
# (or $EWS_EBS50_STATE_DIR), printing what the device's scripts print.
st="${EWS_EBS50_STATE_DIR:-$(dirname "$0")/state}"; mkdir -p "$st"
name="$(basename "$0")"; echo "$name $*" >> "$st/calls"
get() { cat "$st/$1" 2>/dev/null || echo "$2"; }
put() { echo "$2" > "$st/$1"; }
case "$name" in
  get_hostname.sh) get hostname ebs50 ;;
  set_hostname.sh) put hostname "$1" ;;
  set_static_ethernet_settings.sh) put ethernet "static $*" ;;
  set_dynamic_ethernet_settings.sh) put ethernet dhcp ;;
  get_ethernet_if_name.sh) echo eth0 ;;
  check_ethernet_cable_connected.sh) get cable 1 ;;
  get_network_links_filenames.sh) printf '2\n3\n' ;;
  get_file_contents.sh) [ "$1" = 2 ] && echo "NETWORK_FILE=/etc/systemd/network/eth0.network" || echo "NETWORK_FILE=/etc/systemd/network/wlan.network" ;;
  get_dhcp_lease_file_path.sh) echo "/run/systemd/netif/leases/$1" ;;
  get_dhcp_info.sh) printf '192.168.10.20\n255.255.255.0\n192.168.10.1\n192.168.10.1 192.168.10.2\n' ;;
  set_ap.sh) if [ -z "$1" ]; then echo AP-DISABLED; else put access_point "enabled $*"; echo AP-ENABLED; fi ;;
  disable_access_point.sh) put access_point disabled ;;
  get_wifi_access_point_status.sh) get access_point disabled | cut -d' ' -f1 ;;
  change_wifi_access_point_region.sh) put region "$1" ;;
  get_supported_channels.sh) printf '1\n6\n11\n36\n40\n44\n48\n' ;;
  set_static_wifi_settings.sh) put wifi_address "$*" ;;
  set_up_dhcp_server.sh) put dhcp_server "active $*" ;;
  disable_dhcp_server.sh) put dhcp_server inactive ;;
  get_dhcp_server_status.sh) get dhcp_server inactive | cut -d' ' -f1 ;;
  get_dhcp_leases_server.sh) read -r s from to rest < <(get dhcp_server inactive)
    [ "$s" = active ] && echo "$(( $(date +%s) + 86400 )) 02:00:00:00:00:01 $from client1" ;;
  scan_networks.sh) echo "bssid|ssid|frequency|level|signal|wpa|wpa2|wep|tkip|ccmp"
    echo "02:00:00:00:01:01|Shop|2437|-40|80|n|y|n|n|y"; echo "02:00:00:00:01:02|Office|5180|-70|30|y|y|n|y|y" ;;
  get_network_ssid.sh) get wifi_client "" | cut -d' ' -f1 ;;
  set_dynamic_wifi_settings.sh) put wifi_address dhcp ;;
  connect_wpa_supplicant.sh) echo "SCANNING"; echo "ASSOCIATING"
    if [ ${#2} -ge 8 ]; then put wifi_client "$1"; echo COMPLETED; else echo 4WAY_HANDSHAKE; echo DISCONNECTED; fi ;;
  disconnect_wifi.sh) rm -f "$st/wifi_client" ;;
  get_wpa_cli_status.sh) if [ -s "$st/wifi_client" ]; then echo "ssid=$(get wifi_client)"; echo "wpa_state=COMPLETED"; else echo "wpa_state=DISCONNECTED"; fi ;;
  disable_openvpn.sh|disable_openvpn_service.sh) put openvpn stopped ;;
  create_credentials_file.sh) put openvpn_credentials "$1" ;;
  set_openvpn.sh) if [ -d "$1" ]; then put openvpn "running $1"; echo "Initialization Sequence Completed"; else echo "error: no folder $1"; exit 1; fi ;;
  get_openvpn_assigned_ip.sh) [ "$(get openvpn stopped | cut -d' ' -f1)" = running ] && echo 10.8.0.6 || echo "error: not connected" ;;
  get_ssh_status.sh) [ "$(get ssh enabled)" = enabled ] && echo /etc/systemd/system/sockets.target.wants/sshd.socket || echo "ls: sshd.socket: No such file or directory" ;;
  enable_ssh.sh) put ssh enabled ;;
  disable_ssh.sh) put ssh disabled ;;
  mysql_remote_access_enabled.sh) get mysql_remote 0 ;;
  enable_mysql_remote_access.sh) put mysql_remote 1 ;;
  disable_mysql_remote_access.sh) put mysql_remote 0 ;;
  get_crypt_value.sh) grep "^$1:" "$st/shadow" 2>/dev/null | cut -d: -f2 || true ;;
  change_password.sh) h="$(openssl passwd -6 "$2")"; grep -v "^$1:" "$st/shadow" > "$st/shadow.new" 2>/dev/null; echo "$1:$h" >> "$st/shadow.new"; mv "$st/shadow.new" "$st/shadow" ;;
  set_ntp_servers.sh) put ntp "$1"; [ -n "$2" ] && put timezone "$2" || true ;;
  get_ntp_last_sync.sh) echo "Status=synchronized"; echo "ActiveServer=$(get ntp 0.pool.ntp.org)"; echo "Service=systemd-timesyncd"; echo "LastSyncUnixSeconds=$(date +%s)" ;;
  get_timezones.sh) printf 'UTC\nEurope/Amsterdam\nEurope/London\nAmerica/New_York\nAsia/Tokyo\n' ;;
  get_usb_mender_files.sh) ls -1 "$st/usb/"*.mender 2>/dev/null; echo ;;
  balancer_client_running.sh) get balancer inactive ;;
  balancer_client_enable_start.sh) put balancer active ;;
  balancer_client_stop_disable.sh) put balancer inactive ;;
  *) echo "unknown script $name" >&2; exit 1 ;;
esac
