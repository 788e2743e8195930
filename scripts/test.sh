#!/usr/bin/env bash
# Installs what is missing, starts MariaDB and runs every test of the solution.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
bash "$ROOT/scripts/setup.sh"
bash "$ROOT/scripts/db.sh"
export MONO_IOMAP=all
cd "$ROOT"
dotnet test SMART.sln "$@"
