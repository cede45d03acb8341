#!/usr/bin/env bash
# Stand-in for the serial cable to the VelroTro ECU: runs a command with the ECU stand-in (stubs/Ecu) on a serial port
# that the tuner finds. socat makes a pty pair; inside a private mount namespace one end is made to look like the
# serial port /dev/ttyS0 as System.IO.Ports lists ports on Linux (an entry in a tmpfs mounted over /sys/class/tty, and
# /dev/ttyS0 bound to the pty), and `\\.\/dev` in the working directory links to /dev, since the tuner opens
# `\\.\` + port name, a relative path on Linux. The ECU runs on the other end. The project's code stays as it is.
#
# usage: stubs/with-ecu.sh [--no-ecu] [ECU options] -- COMMAND [ARGS...]
#   ECU options go to the ECU as they are: [--eeprom PATH] [--layout N] [--firmware N] [--key N]
#   --no-ecu   start no ECU: the command starts and stops its own, as below
# COMMAND runs in the working directory with these in its environment:
#   ECU_PORT  the port name the tuner lists and opens (/dev/ttyS0)
#   ECU_TTY   the ECU's end of the pty
#   ECU_DLL   the built ECU: dotnet "$ECU_DLL" "$ECU_TTY" [ECU options]
# A command that runs the tuner in another working directory links `\\.\/dev` to /dev there too. Needs root.

set -euo pipefail

root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
port=ttyS0

if [ "${WITH_ECU_NAMESPACE:-}" != "$$" ]; then
    command -v socat >/dev/null || { apt-get update -qq && apt-get install -y -qq socat; } >&2
    build=$(dotnet build "$root/stubs/Ecu/Ecu.csproj" -nologo -v q 2>&1) || { echo "$build" >&2; exit 1; }
    export WITH_ECU_NAMESPACE=$$
    exec unshare --mount --propagation private "$BASH" "${BASH_SOURCE[0]}" "$@"
fi
unset WITH_ECU_NAMESPACE

start_ecu=1
ecu_options=()
while [ $# -gt 0 ] && [ "$1" != "--" ]; do
    case "$1" in
        --no-ecu) start_ecu=0 ;;
        *) ecu_options+=("$1") ;;
    esac
    shift
done
if [ $# -lt 2 ]; then
    echo "usage: $0 [--no-ecu] [--eeprom PATH] [--layout N] [--firmware N] [--key N] -- COMMAND [ARGS...]" >&2
    exit 2
fi
shift

tmp=$(mktemp -d /tmp/with-ecu.XXXXXX)
socat_pid=
ecu_pid=
made_node=0
made_link=0
cleanup()
{
    set +e
    [ -n "$ecu_pid" ] && kill "$ecu_pid" 2>/dev/null && wait "$ecu_pid" 2>/dev/null
    [ -n "$socat_pid" ] && kill "$socat_pid" 2>/dev/null && wait "$socat_pid" 2>/dev/null
    if [ "$made_node" = 1 ]; then
        umount "/dev/$port" 2>/dev/null
        rm -f "/dev/$port"
    fi
    if [ "$made_link" = 1 ]; then
        rm -f './\\.\/dev'
        rmdir './\\.\' 2>/dev/null
    fi
    rm -rf "$tmp"
}
trap cleanup EXIT
trap 'exit 130' INT TERM

# the pty pair: $tmp/tuner for the tuner, $tmp/ecu for the ECU
socat pty,rawer,link="$tmp/tuner" pty,rawer,link="$tmp/ecu" &
socat_pid=$!
for _ in $(seq 100); do
    [ -e "$tmp/tuner" ] && [ -e "$tmp/ecu" ] && break
    sleep 0.05
done

# the port as SerialPort.GetPortNames lists it: /sys/class/tty/ttyS*/device/id and the /dev node
mount -t tmpfs tmpfs /sys/class/tty
mkdir -p "/sys/class/tty/$port/device"
: > "/sys/class/tty/$port/device/id"
if [ ! -e "/dev/$port" ]; then
    : > "/dev/$port"
    made_node=1
fi
mount --bind "$tmp/tuner" "/dev/$port"

# the tuner opens \\.\/dev/ttyS0, relative to its working directory
if [ ! -e './\\.\/dev' ]; then
    mkdir -p './\\.\'
    ln -s /dev './\\.\/dev'
    made_link=1
fi

export ECU_PORT="/dev/$port"
export ECU_TTY="$tmp/ecu"
export ECU_DLL="$root/stubs/Ecu/bin/Debug/net10.0/Ecu.dll"

if [ "$start_ecu" = 1 ]; then
    dotnet "$ECU_DLL" "$ECU_TTY" "${ecu_options[@]}" > >(tee "$tmp/ecu.log" >&2) &
    ecu_pid=$!
    for _ in $(seq 200); do
        grep -q '^ECU: firmware' "$tmp/ecu.log" 2>/dev/null && break
        kill -0 "$ecu_pid" 2>/dev/null || { echo "$0: the ECU did not start" >&2; exit 1; }
        sleep 0.05
    done
fi

status=0
"$@" || status=$?
exit "$status"
