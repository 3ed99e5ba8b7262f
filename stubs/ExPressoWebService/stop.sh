#!/usr/bin/env bash
# Stops the stand-in of the database web service (settings as in start.sh).
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
state=${EXPRESSO_WEBSERVICE_STATE:-$(cd "$here/../.." && pwd)/.stand-ins/webservice}
if [ -f "$state/service.pid" ]; then
  pid=$(cat "$state/service.pid")
  kill "$pid" 2>/dev/null
  for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  rm -f "$state/service.pid"
fi
exit 0
