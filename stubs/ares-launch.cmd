#!/bin/sh
# Stand-in for LG's webOS CLI ares-launch and the TV: --device NAME APPID launches an installed app.
. "$(dirname "$0")/ares-stub.sh"
authorized "$2"
grep -qx "$3" "$tv/installed" 2>/dev/null || fail "App $3 is not installed."
echo "$3" >> "$tv/launched"
echo "Launched application $3"
