#!/bin/bash
# Stand-in for the EBS-50 system script update_firmware.sh '<file.mender>' (run by SystemHelper.ExecuteBashCommand).
# Installs nothing: records the image in state/firmware and writes the result where SystemUpdateHelper reads it,
# /home/root/system_scripts/mender_out (an "error" line when the image is missing or empty).
st="${EWS_EBS50_STATE_DIR:-$(dirname "$0")/state}"; mkdir -p "$st" /home/root/system_scripts
out=/home/root/system_scripts/mender_out
if [ -s "$1" ]; then
  echo "$(date -u +%FT%TZ) $(sha256sum "$1" | cut -d' ' -f1) $1" >> "$st/firmware"
  echo "Installing artifact... 100%" > "$out"
else
  echo "error: cannot read artifact $1" > "$out"
  exit 1
fi
