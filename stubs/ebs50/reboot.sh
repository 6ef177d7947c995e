#!/bin/bash
# Stand-in for the EBS-50 system script reboot.sh: records the request in state/reboots (it does not reboot).
st="${EWS_EBS50_STATE_DIR:-$(dirname "$0")/state}"; mkdir -p "$st"
date -u +%FT%TZ >> "$st/reboots"
