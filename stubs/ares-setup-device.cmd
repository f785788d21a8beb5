#!/bin/sh
# Stand-in for LG's webOS CLI ares-setup-device: -a NAME -i host=H -i ... writes profile NAME,
# -r NAME removes it.
. "$(dirname "$0")/ares-stub.sh"
case "$1" in
  -r) profile "$2"; rm "$ares/$2"; echo "Removed device $2." ;;
  -a) name=$2; shift 2
      info=$(while [ $# -gt 1 ]; do echo "$2"; shift 2; done)
      echo "$info" | grep -q '^host=.' || fail "Invalid device address: host is empty."
      echo "$info" > "$ares/$name"; echo "Added device $name." ;;
  *) fail "Usage: ares-setup-device -a NAME -i host=H ... | -r NAME" ;;
esac
