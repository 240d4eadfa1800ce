#!/usr/bin/env bash
# Starts the site on 127.0.0.1:PORT (default 8080): nginx in front, fastcgi-mono-server4 behind.
# Usage: ./run.sh [port]      WEBROOT=dir ./run.sh  serves another copy of the web root.
set -e
cd "$(dirname "$0")"
TOP=$(pwd)
PORT=${1:-8080}
WEBROOT=$(cd "${WEBROOT:-$TOP/002_FlashV4/src}" && pwd)
[ -f "$WEBROOT/bin/FlashV4.dll" ] || dotnet build "$TOP/002_FlashV4/FlashV4.csproj" -v q -nologo
for d in db data; do
  [ -f "$WEBROOT/App_Data/$d.db" ] || sqlite3 "$WEBROOT/App_Data/$d.db" < "$WEBROOT/App_Data/$d.sql"
done
RUN=$(mktemp -d /tmp/flashv4.XXXXXX)
SOCK="$RUN/fcgi.sock"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
user root;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { worker_connections 256; }
http {
  include /etc/nginx/mime.types;
  access_log off;
  client_body_temp_path $RUN/body; fastcgi_temp_path $RUN/fastcgi; proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi; scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $WEBROOT;
    index index.shtml Index.aspx;
    charset utf-8;
    location ~* ^/(App_Data|bin|obj|Properties)/ { deny all; }
    location ~* \.(cs|config|sql|inc)$ { deny all; }
    location ~ \.shtml$ { ssi on; }
    location = /class   { rewrite ^ /Class/Index.aspx last; }
    location = /class1  { rewrite ^ /Class1/Class1.aspx last; }
    location = /flash   { rewrite ^ /Flash/Index.aspx last; }
    location = /play    { rewrite ^ /Play/category.aspx last; }
    location = /replay  { rewrite ^ /Replay/Index.aspx last; }
    location = /s       { rewrite ^ /S/Index.aspx last; }
    location = /Bask/login.aspx { rewrite ^ /Bask/Login.aspx last; }
    location ~* \.(aspx|ashx|axd)$ {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$SOCK;
      ssi on;
    }
  }
}
CONF
cleanup() { kill $FCGI $NGINX 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$RUN"; }
trap cleanup EXIT
trap 'exit 0' INT TERM
export MONO_IOMAP=all
(cd "$WEBROOT" && exec fastcgi-mono-server4 /applications=/:"$WEBROOT" /socket=unix /filename="$SOCK" /printlog=false) &
FCGI=$!
nginx -c "$RUN/nginx.conf" -p "$RUN" &
NGINX=$!
echo "FlashV4 on http://127.0.0.1:$PORT/ (Ctrl-C stops)"
wait
