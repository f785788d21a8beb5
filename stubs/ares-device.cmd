#!/bin/sh
# Stand-in for LG's webOS CLI ares-device and the TV: --device NAME --system-info prints its details.
. "$(dirname "$0")/ares-stub.sh"
authorized "$2"
sed -n 's/^host=/host: /p' "$ares/$2"
echo "modelName: webOS TV stand-in"
