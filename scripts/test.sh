#!/usr/bin/env bash
# Builds everything, recreates the database fresh, starts the site, runs the tests, stops what it started.
set -uo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
cd "$ROOT"
dotnet build PELBENEX.sln -nologo -v q || exit 1
db_running=no
mariadb --no-defaults --socket="$ROOT/var/mariadb/mysqld.sock" -uroot -e 'SELECT 1' >/dev/null 2>&1 && db_running=yes
"$ROOT/scripts/db.sh" --fresh || exit 1
rm -rf "$ROOT/var/files" "$ROOT/var/web-8080/mail" "$ROOT/var/ocr-test"
stop() {
  PORT=8080 "$ROOT/scripts/web.sh" stop
  [ "$db_running" = yes ] || "$ROOT/scripts/db.sh" stop
}
trap stop EXIT
PORT=8080 NO_BUILD=1 "$ROOT/scripts/web.sh" || exit 1
dotnet test tests/PELBENEX.Tests/PELBENEX.Tests.csproj --no-build -nologo "$@"
