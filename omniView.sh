#!/bin/sh
# Starts the viewer stand-in (stubs/omniView) through a copy of the mono binary named omniView,
# the name under which OmniBuild looks for the viewer's process. Build first: dotnet build OmniBuild.slnx
dir="$(cd "$(dirname "$0")" && pwd)/stubs/omniView/bin/Debug/net48"
[ -x "$dir/omniView" ] || cp "$(command -v mono)" "$dir/omniView"
export MONO_IOMAP=all
exec "$dir/omniView" "$dir/omniView.exe" "$@"
