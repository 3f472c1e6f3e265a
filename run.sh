#!/usr/bin/env bash
# Installs what a new Debian machine lacks, builds the hotkey stand-in in stubs/, then on a display
# of its own (Xvfb, with openbox as window manager):
#   bash run.sh test    builds CommandMenu and runs its tests
#   bash run.sh start   builds and starts CommandMenu, with trayer as the system tray
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-devel libmono-system-windows-forms4.0-cil xvfb openbox trayer xdotool libx11-dev"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
gcc -shared -fPIC -O2 -o stubs/libuser32.so stubs/user32.c -lX11 -lpthread

export DISPLAY=:${DISPLAY_NUMBER:-77} MONO_IOMAP=all LD_LIBRARY_PATH=$PWD/stubs
Xvfb $DISPLAY -screen 0 1280x1024x24 -nolisten tcp &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
until xdotool getdisplaygeometry >/dev/null 2>&1; do sleep 0.2; done
# Xvfb may drop a connection that opens right after another has closed.
sleep 0.5
openbox &
sleep 1

case "${1:-test}" in
    test)
        # The tests write their settings into a folder of their own.
        XDG_CONFIG_HOME=$(mktemp -d) dotnet test tests
        ;;
    start)
        trayer --edge top --align right --widthtype pixel --width 100 --heighttype pixel --height 24 &
        dotnet build src
        mono src/bin/Debug/net48/CommandMenu.exe
        ;;
esac
