#!/usr/bin/env bash
# Starts the PELBENEX site: build, database, fastcgi-mono-server4 and nginx on 127.0.0.1:$PORT (8080).
#   web.sh [start]   web.sh stop      (PORT=8081 web.sh ... for another copy; NO_BUILD=1 skips the build)
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
PORT=${PORT:-8080}
FCGI=$((PORT + 1000))
WEB=$ROOT/001_PELBENEXWeb/src/PELBENEX.Web
RUN=$ROOT/var/web-$PORT
stop() {
  for p in nginx fastcgi; do
    [ -f "$RUN/$p.pid" ] || continue
    pid=$(cat "$RUN/$p.pid")
    kill "$pid" 2>/dev/null || true
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    rm -f "$RUN/$p.pid"
  done
}
if [ "${1:-start}" = stop ]; then stop; exit 0; fi
stop
[ -n "${NO_BUILD:-}" ] || dotnet build "$WEB/PELBENEX.Web.csproj" -v q -nologo
"$ROOT/scripts/db.sh"
mkdir -p "$RUN/tmp" "$ROOT"/var/files/{documents,userfiles,images}
sed "s#@VAR@#$ROOT/var#g" "$ROOT/001_PELBENEXWeb/src/PELBENEXWebConfiguration.data.sample" >"$RUN/C:\\PELBENEX\\PELBENEXWebConfiguration.data"
sed -e "s#@RUN@#$RUN#g" -e "s#@PORT@#$PORT#g" -e "s#@FCGI@#$FCGI#g" -e "s#@ROOT@#$WEB#g" "$ROOT/001_PELBENEXWeb/src/nginx.conf" >"$RUN/nginx.conf"
cd "$RUN"
TMPDIR="$RUN/tmp" setsid fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:$FCGI >"$RUN/fastcgi.log" 2>&1 </dev/null &
echo $! >"$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf" -p "$RUN" 2>/dev/null
for _ in $(seq 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/Login.aspx" || true)
  [ "$code" = 200 ] && break
  sleep 1
done
[ "$code" = 200 ] || { echo "El sitio no respondió (HTTP $code); ver $RUN/fastcgi.log" >&2; exit 1; }
echo "PELBENEX: http://127.0.0.1:$PORT/Login.aspx"
