#!/usr/bin/env bash
# The README's test command: builds every project of Backend.sln and runs every test under Xvfb.
# Test projects run one after another (-m:1): the program tests share the SQL Server stand-in,
# which they start with seeds of their own, and the web service stand-in; both are stopped at the end.
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
xvfb-run -a dotnet test Backend.sln -m:1
status=$?
bash stubs/SqlServer/stop.sh
bash stubs/ExPressoWebService/stop.sh
exit $status
