#!/usr/bin/env bash
# MariaDB for PELBENEX on 127.0.0.1:3306, data under var/mariadb.
#   db.sh          start it unless it runs; load the schema + seed into `dbo` when the database is absent
#   db.sh --fresh  the same, with database `dbo` dropped and loaded anew
#   db.sh stop     stop it
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
DIR=$ROOT/var/mariadb
SOCK=$DIR/mysqld.sock
SQL() { mariadb --no-defaults --socket="$SOCK" -uroot "$@"; }
if [ "${1:-}" = stop ]; then
  mariadb-admin --no-defaults --socket="$SOCK" -uroot shutdown 2>/dev/null || true
  exit 0
fi
mkdir -p "$DIR"
if ! SQL -e 'SELECT 1' >/dev/null 2>&1; then
  if [ ! -d "$DIR/data/mysql" ]; then
    mariadb-install-db --no-defaults --user=root --datadir="$DIR/data" --auth-root-authentication-method=normal --skip-test-db >"$DIR/install.log"
  fi
  mariadbd --no-defaults --user=root --datadir="$DIR/data" --socket="$SOCK" --pid-file="$DIR/mysqld.pid" \
    --port=3306 --bind-address=127.0.0.1 --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    >"$DIR/mysqld.log" 2>&1 &
  for _ in $(seq 100); do SQL -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 0.2; done
  SQL -e 'SELECT 1' >/dev/null
fi
if [ "${1:-}" = --fresh ]; then SQL -e 'DROP DATABASE IF EXISTS dbo'; fi
if ! SQL -e 'USE dbo' 2>/dev/null; then SQL <"$ROOT/002_PELBENEXBL/src/PELBENEX.DA/pelbenex.sql"; fi
