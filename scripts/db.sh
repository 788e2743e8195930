#!/usr/bin/env bash
# Starts MariaDB (standing in for SQL Server) on 127.0.0.1:3306 and creates the DevMon database (idempotent).
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
DATA="${SMART_DB_DIR:-/var/tmp/smart-mariadb}"
SOCK="$DATA/mysqld.sock"
DB="${SMART_DB_NAME:-DevMon}"
if ! mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$DATA/mysql" ]; then
    mkdir -p "$DATA"
    mariadb-install-db --user=root --datadir="$DATA" --auth-root-authentication-method=socket >/dev/null
  fi
  nohup mariadbd --user=root --datadir="$DATA" --socket="$SOCK" --bind-address=127.0.0.1 --port=3306 \
    --sql-mode=MSSQL --lower-case-table-names=1 --pid-file="$DATA/mysqld.pid" \
    --log-error="$DATA/error.log" --skip-name-resolve >/dev/null 2>&1 &
  for i in $(seq 1 60); do
    mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
mariadb --socket="$SOCK" -uroot <<SQL
CREATE DATABASE IF NOT EXISTS \`$DB\`;
CREATE USER IF NOT EXISTS 'smart'@'127.0.0.1' IDENTIFIED BY 'smart';
CREATE USER IF NOT EXISTS 'smart'@'localhost' IDENTIFIED BY 'smart';
GRANT ALL PRIVILEGES ON *.* TO 'smart'@'127.0.0.1';
GRANT ALL PRIVILEGES ON *.* TO 'smart'@'localhost';
SET GLOBAL log_bin_trust_function_creators = 1;
SQL
for f in "$ROOT"/001_SMARTDataLayerDevMon/sql/*.sql; do
  [ -f "$f" ] && mariadb --socket="$SOCK" -uroot "$DB" < "$f"
done
