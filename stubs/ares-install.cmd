#!/bin/sh
# Stand-in for LG's webOS CLI ares-install and the TV: --device NAME PACKAGE installs the app whose
# id is the package's file name up to its first '_'.
. "$(dirname "$0")/ares-stub.sh"
authorized "$2"
[ -s "$3" ] || fail "Package $3 is missing or empty."
basename "$3" | cut -d_ -f1 >> "$tv/installed"
echo "Success"
