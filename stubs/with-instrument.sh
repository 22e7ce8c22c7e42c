#!/usr/bin/env bash
# Runs COMMAND with the instrument stand-in (stubs/Instrument) on the other end of the serial port
# /dev/ttyS0: socat makes a pseudo-terminal pair, the stand-in opens one end, and COMMAND runs in
# a private mount namespace where the other end is bound on /dev/ttyS0 and /sys/class/tty lists
# it, as .NET's SerialPort.GetPortNames needs. Nothing stays mounted or running afterwards.
# Usage: bash stubs/with-instrument.sh COMMAND...
set -e
here=$(cd "$(dirname "$0")" && pwd)
command -v socat >/dev/null || { apt-get update -qq && apt-get install -y -qq socat >/dev/null; }
work=$(mktemp -d)
log=$(mktemp /tmp/instrument-XXXXXX.log)
echo "instrument stand-in log: $log"
cleanup()
{
    kill $instrument_pid $socat_pid 2>/dev/null || true
    wait 2>/dev/null || true
    rm -rf "$work"
}
trap cleanup EXIT
dotnet build "$here/Instrument" -nologo -v q >"$log" 2>&1 || { cat "$log"; exit 1; }
socat pty,raw,echo=0,link="$work/instrument" pty,raw,echo=0,link="$work/pc" &
socat_pid=$!
for i in $(seq 100); do [ -e "$work/pc" ] && [ -e "$work/instrument" ] && break; sleep 0.1; done
dotnet "$here/Instrument/bin/Debug/net10.0/Instrument.dll" "$work/instrument" >>"$log" 2>&1 &
instrument_pid=$!
for i in $(seq 300); do grep -q '^ready' "$log" && break; sleep 0.1; done
grep -q '^ready' "$log" || { echo "the instrument stand-in did not start"; cat "$log"; exit 1; }
rc=0
unshare -m bash -c '
    set -e
    mount --make-rprivate /
    mount -t tmpfs tty /sys/class/tty
    mkdir -p /sys/class/tty/ttyS0/device
    touch /sys/class/tty/ttyS0/device/id
    mount --bind "$1" /dev/ttyS0
    shift
    exec "$@"' with-instrument "$(readlink -f "$work/pc")" "$@" || rc=$?
exit $rc
