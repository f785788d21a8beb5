# Shared by the ares-*.cmd stand-ins for LG's webOS CLI and the TV it talks to; sourced, not run.
# Device profiles live in ~/.webos/ares/NAME, keys in ~/.ssh/NAME_webos, and the stand-in TV
# lists its installed and launched app ids in ~/.webos/tv/installed and ~/.webos/tv/launched.
ares="$HOME/.webos/ares"
tv="$HOME/.webos/tv"
mkdir -p "$ares" "$tv"
fail() { echo "$*" >&2; exit 1; }
profile() { [ -f "$ares/$1" ] || fail "Device $1 is not set up."; }
authorized() { profile "$1"; [ -f "$HOME/.ssh/$1_webos" ] || fail "Authentication failed: no key for device $1."; }
