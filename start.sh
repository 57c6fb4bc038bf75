#!/usr/bin/env bash
# Starts the service in the foreground under mono-service (stop it with Ctrl+C or SIGTERM).
# Like a Windows install binding a certificate with netsh, it first makes the one Mono's
# HttpListener needs for https on port 19236, when it is missing. The service runs in bin/, where
# the folder C: stands for the drive its log (C:\MyServiceLog.txt) is written to.
set -e
root=$(cd "$(dirname "$0")" && pwd)
certs=~/.config/.mono/httplistener
if [ ! -f "$certs/19236.cer" ]; then
  mkdir -p "$certs"
  (cd "$certs" && makecert -r -eku 1.3.6.1.5.5.7.3.1 -n "CN=localhost" -sv 19236.pvk 19236.cer >/dev/null)
fi
mkdir -p "$root/bin/C:"
export MONO_IOMAP=all
exec mono-service --no-daemon -d:"$root/bin" "$root/bin/LocalService.exe"
