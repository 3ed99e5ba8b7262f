#!/usr/bin/env bash
# Starts the stand-in of the database web service wsExpressoDB.asmx unless it runs, then runs the
# given command, if any, for example:
#   bash stubs/ExPressoWebService/start.sh mono examples/ObdeDorExample/bin/Debug/net48/ObdeDorExample.exe
# Its address is http://127.0.0.1:$EXPRESSO_WEBSERVICE_PORT/ExPressoWebService/wsExpressoDB.asmx.
# Settings (environment):
#   EXPRESSO_WEBSERVICE_STATE  folder of its state (default .stand-ins/webservice at the root)
#   EXPRESSO_WEBSERVICE_DATA   folder of its records (default $EXPRESSO_WEBSERVICE_STATE/data)
#   EXPRESSO_WEBSERVICE_PORT   HTTP port on 127.0.0.1 (default 18080)
set -euo pipefail
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export EXPRESSO_WEBSERVICE_STATE=${EXPRESSO_WEBSERVICE_STATE:-$(cd "$here/../.." && pwd)/.stand-ins/webservice}
export EXPRESSO_WEBSERVICE_DATA=${EXPRESSO_WEBSERVICE_DATA:-$EXPRESSO_WEBSERVICE_STATE/data}
export EXPRESSO_WEBSERVICE_PORT=${EXPRESSO_WEBSERVICE_PORT:-18080}
mkdir -p "$EXPRESSO_WEBSERVICE_STATE" "$EXPRESSO_WEBSERVICE_DATA"
pidfile=$EXPRESSO_WEBSERVICE_STATE/service.pid

running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

exe=$here/bin/Debug/net48/ExPressoWebService.exe
[ -f "$exe" ] || dotnet build "$here/ExPressoWebService.csproj" -v q >/dev/null
if ! running "$pidfile"; then
  (exec nohup mono "$exe" >> "$EXPRESSO_WEBSERVICE_STATE/service.log" 2>&1 < /dev/null) &
  echo $! > "$pidfile"
  for _ in $(seq 100); do
    (exec 3<>/dev/tcp/127.0.0.1/"$EXPRESSO_WEBSERVICE_PORT") 2>/dev/null && break
    running "$pidfile" || { cat "$EXPRESSO_WEBSERVICE_STATE/service.log" >&2; exit 1; }
    sleep 0.2
  done
fi

if [ $# -gt 0 ]; then
  exec "$@"
fi
