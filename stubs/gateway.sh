#!/usr/bin/env bash
# A stand-in for the server (the gateway), not the gateway itself: see stubs/Gateway/Gateway.cs.
# Usage: bash stubs/gateway.sh DATA_FOLDER PORT
# Builds the stand-in if its build is missing, then runs it on 127.0.0.1:PORT until stopped.
set -euo pipefail
if [ $# -ne 2 ]; then
  echo "usage: bash stubs/gateway.sh DATA_FOLDER PORT" >&2
  exit 2
fi
here=$(cd "$(dirname "$0")" && pwd)
exe=$here/Gateway/bin/Debug/net48/Gateway.exe
[ -e "$exe" ] || dotnet build "$here/Gateway/Gateway.csproj" >&2
exec mono "$exe" "$1" "$2"
