#!/usr/bin/env bash
# Installs what this machine lacks to build, test and run the service (idempotent).
set -e
need=()
command -v mono >/dev/null 2>&1 || need+=(mono-devel)
command -v mono-service >/dev/null 2>&1 || need+=(mono-4.0-service)
command -v mariadbd >/dev/null 2>&1 || need+=(mariadb-server)
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q
  apt-get install -y -q --no-install-recommends "${need[@]}"
fi
