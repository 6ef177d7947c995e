#!/bin/bash
# Stand-in for the EBS-50 system script restart_application.sh: records the request in state/restarts
# (it does not restart the server).
st="${EWS_EBS50_STATE_DIR:-$(dirname "$0")/state}"; mkdir -p "$st"
date -u +%FT%TZ >> "$st/restarts"
