#!/usr/bin/env bash
# Installs what is missing, starts MariaDB and runs every test of the solution.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
bash "$ROOT/scripts/setup.sh"
bash "$ROOT/scripts/db.sh"
bash "$ROOT/scripts/sshd.sh"
export MONO_IOMAP=all
# The alert and report steps read the local clock (alerts go out from 10:00): run the tests in the
# fixed-offset zone where it is now about noon.
h=$(date -u +%-H); k=$((12 - h))
if [ $k -ge 0 ]; then export TZ="Etc/GMT-$k"; else export TZ="Etc/GMT+$((-k))"; fi
cd "$ROOT"
dotnet test SMART.sln "$@"
