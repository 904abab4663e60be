#!/usr/bin/env bash
# Starts a device stand-in whose folder is DEVICE_FOLDER (its $HOME): bash stubs/device.sh DEVICE_FOLDER
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
[ $# -eq 1 ] || { echo "usage: bash stubs/device.sh DEVICE_FOLDER" >&2; exit 2; }
mkdir -p "$1"
exe="$here/Device/bin/Debug/net48/Device.exe"
db="$here/../MelraVia.MT.Android/Assets/AskEDMT3.db3"
[ -e "$db" ] || sqlite3 "$db" < "${db%.db3}.sql"
[ -e "$exe" ] || dotnet build "$here/Device/Device.csproj" >&2
# The device's process runs in its folder, so files the app names by relative paths stay there.
cd "$1" && HOME="$(pwd)" exec mono "$exe"
