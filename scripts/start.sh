#!/usr/bin/env bash
# Installs what is missing, starts MariaDB, builds the service and runs it in the foreground under mono-service (Ctrl-C ends it).
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
bash "$ROOT/scripts/setup.sh"
bash "$ROOT/scripts/db.sh"
export MONO_IOMAP=all
cd "$ROOT"
dotnet build 002_SMART/SMART.AlertsService.csproj -c Release
OUT="$ROOT/002_SMART/bin/Release/net48"
cd "$OUT"
exec mono-service --debug -l:"$OUT/service.lock" -m:SMART.AlertsService SMART.AlertsService.exe
