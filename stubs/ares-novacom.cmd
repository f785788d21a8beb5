#!/bin/sh
# Stand-in for LG's webOS CLI ares-novacom and the TV's key server: --device NAME --getkey reads the
# passphrase from stdin and, when it is the TV's (the WEBOS_TV_PASSPHRASE setting), saves NAME's key.
. "$(dirname "$0")/ares-stub.sh"
profile "$2"
read -r passphrase
[ -n "$WEBOS_TV_PASSPHRASE" ] && [ "$passphrase" = "$WEBOS_TV_PASSPHRASE" ] || fail "The passphrase is wrong."
mkdir -p "$HOME/.ssh"
echo "stand-in key for $2" > "$HOME/.ssh/$2_webos"
echo "Key for device $2 saved."
