#!/usr/bin/env bash
# Starts or stops the site: Redis (if not running), fastcgi-mono-server4 and nginx on 127.0.0.1:$SITE_PORT.
#   ./site.sh start   (builds the site first unless NO_BUILD=1)
#   ./site.sh stop
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
SITE="$ROOT/002_BELVADEXCallerWorkerApi/src"
RUN="$ROOT/run"
SITE_PORT="${SITE_PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-9000}"
export MONO_IOMAP=all

stop() {
  [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -p "$RUN" -s stop 2>/dev/null || true
  if [ -f "$RUN/fastcgi.pid" ]; then kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true; rm -f "$RUN/fastcgi.pid"; fi
  pkill -f "fastcgi-mono-server4.exe.*tcp:127.0.0.1:$FCGI_PORT" 2>/dev/null || true
  if [ -f "$RUN/standin.pid" ]; then kill "$(cat "$RUN/standin.pid")" 2>/dev/null || true; rm -f "$RUN/standin.pid"; fi
}

start() {
  stop
  mkdir -p "$RUN/logs" "$RUN/tmp"
  if [ "${NO_BUILD:-0}" != 1 ]; then dotnet build "$SITE/BELVADEX.Caller.WorkerApi.csproj" -nologo -v q >"$RUN/logs/build.log" 2>&1 || { tail -30 "$RUN/logs/build.log"; exit 1; }; fi
  redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --save "" --appendonly no --dir "$RUN"
  # stand-ins of remote HTTP servers (stubs StandInServer) at the Web.config setting StandInPrefix
  nohup csharp -r:"$SITE/bin/Stubs.dll" -e "new Stubs.StandInServer().Start(\"$(sed -n 's/.*key="StandInPrefix" value="\([^"]*\)".*/\1/p' "$SITE/Web.config")\"); System.Threading.Thread.Sleep(-1);" >"$RUN/logs/standin.log" 2>&1 &
  echo $! >"$RUN/standin.pid"
  nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" >"$RUN/logs/fastcgi.log" 2>&1 &
  echo $! >"$RUN/fastcgi.pid"
  cat >"$RUN/nginx.conf" <<CONF
daemon on;
pid $RUN/nginx.pid;
error_log $RUN/logs/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/logs/nginx-access.log;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$SITE_PORT;
    underscores_in_headers on;
    root $SITE;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
  nginx -c "$RUN/nginx.conf" -p "$RUN"
  # the first request compiles Global.asax and runs Application_Start
  for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' -X POST -H 'Content-Type: application/json' -d '{}' "http://127.0.0.1:$SITE_PORT/api/v1/Enum/GetBloodTypeEnum" || true)
    [ "$code" = 200 ] && { echo "site up on http://127.0.0.1:$SITE_PORT"; return 0; }
    sleep 1
  done
  echo "site did not answer; see $RUN/logs" >&2
  exit 1
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
