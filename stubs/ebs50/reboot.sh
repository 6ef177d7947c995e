#!/bin/bash
# Stand-in for the EBS-50 system script reboot.sh: records the request in state/reboots (it does not reboot).
dir="$(dirname "$0")"; mkdir -p "$dir/state"
date -u +%FT%TZ >> "$dir/state/reboots"
