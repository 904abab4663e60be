#!/usr/bin/env bash
# Installs what is missing (Mono, sqlite3), makes the device database from its SQL, builds every
# part and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
[ -e /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ] || need+=(libmono-sqlite4.0-cil)
command -v sqlite3 >/dev/null || need+=(sqlite3)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi

db=MelraVia.MT.Android/Assets/AskEDMT3.db3
rm -f "$db"
sqlite3 "$db" < MelraVia.MT.Android/Assets/AskEDMT3.sql

dotnet build MelraVia.MT.slnx
dotnet test MelraVia.MT.slnx --no-build
