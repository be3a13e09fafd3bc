#!/bin/sh
# Starts OmniBuild through a copy of the mono binary named OmniBuild, so that its one-copy check
# sees another copy. Needs the viewer stand-in running (./omniView.sh) and a display.
dir="$(cd "$(dirname "$0")" && pwd)/src/bin/Debug/net48"
[ -x "$dir/OmniBuild" ] || cp "$(command -v mono)" "$dir/OmniBuild"
export MONO_IOMAP=all
exec "$dir/OmniBuild" "$dir/OmniBuild.exe" "$@"
