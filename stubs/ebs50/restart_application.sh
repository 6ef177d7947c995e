#!/bin/bash
# Stand-in for the EBS-50 system script restart_application.sh: records the request in state/restarts
# (it does not restart the server).
dir="$(dirname "$0")"; mkdir -p "$dir/state"
date -u +%FT%TZ >> "$dir/state/restarts"
