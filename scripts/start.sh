#!/usr/bin/env bash
# Installs what is missing, starts MariaDB, builds the service and runs it in the foreground under mono-service (Ctrl-C ends it).
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
bash "$ROOT/scripts/setup.sh"
bash "$ROOT/scripts/db.sh"
bash "$ROOT/scripts/sshd.sh"
export MONO_IOMAP=all
# The folders the seeded settings (001_SMARTDataLayerDevMon/sql/Settings.sql) name.
mkdir -p /var/tmp/smart/reports /var/tmp/smart/csv /var/tmp/smart/devicefiles /var/tmp/smart/certificates
cd "$ROOT"
dotnet build 002_SMART/SMART.AlertsService.csproj -c Release
# The stand-in for the remote services (stubs/RemoteServices) on the port App.config names, unless already up.
REMOTE_DATA=/var/tmp/smart/remote
mkdir -p "$REMOTE_DATA/ade/dispositivi" "$REMOTE_DATA/ade/corrispettivi"
bash "$ROOT/scripts/sdi.sh" "$REMOTE_DATA"
dotnet build stubs/RemoteServices/RemoteServices.csproj -c Release
if ! (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; then
  nohup mono stubs/RemoteServices/bin/Release/net48/RemoteServices.exe --port 5080 --data "$REMOTE_DATA" > /var/tmp/smart/remote.log 2>&1 &
fi
OUT="$ROOT/002_SMART/bin/Release/net48"
cd "$OUT"
exec mono-service --debug -l:"$OUT/service.lock" -m:SMART.AlertsService SMART.AlertsService.exe
