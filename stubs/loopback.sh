#!/bin/sh
# Stand-in for a serial device wired in loopback: runs COMMAND with LOOPBACK_PORT set to a
# pseudo-terminal whose written bytes come straight back, as through a loopback plug on a real
# port, and with modemlines.c preloaded so that the pseudo-terminal answers for its modem lines.
# Usage: stubs/loopback.sh COMMAND...
set -e
dir=$(mktemp -d)
cc -shared -fPIC -o "$dir/modemlines.so" "$(dirname "$0")/modemlines.c" -ldl
port="$dir/ttyLOOP"
socat "pty,raw,echo=0,link=$port" exec:cat &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; rm -rf "$dir"' EXIT
tries=0
while [ ! -e "$port" ]; do
	tries=$((tries + 1))
	[ $tries -le 100 ] || { echo "loopback.sh: socat made no port" >&2; exit 1; }
	sleep 0.1
done
status=0
LD_PRELOAD="$dir/modemlines.so" LOOPBACK_PORT="$port" "$@" || status=$?
exit $status
