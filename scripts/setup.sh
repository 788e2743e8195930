#!/usr/bin/env bash
# Installs what this machine lacks to build, test and run the service (idempotent).
set -e
need=()
command -v mono >/dev/null 2>&1 || need+=(mono-devel)
command -v mono-service >/dev/null 2>&1 || need+=(mono-4.0-service)
command -v mariadbd >/dev/null 2>&1 || need+=(mariadb-server)
command -v chromium >/dev/null 2>&1 || need+=(chromium)
command -v /usr/sbin/sshd >/dev/null 2>&1 || need+=(openssh-server)
command -v openssl >/dev/null 2>&1 || need+=(openssl)
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q
  apt-get install -y -q --no-install-recommends "${need[@]}"
fi
# Playwright drives Debian's chromium, laid where it looks (no browser download at run time).
bash "$(dirname "$0")/chromium.sh"
