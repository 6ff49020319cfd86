#!/bin/bash
# Builds, loads db/ into MariaDB and serves site/ on 127.0.0.1:$PORT (default 8080) through
# fastcgi-mono-server4 behind nginx, until stopped. NO_BUILD=1 skips the build and the database load.
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
export TALDAVEL_HOME=${TALDAVEL_HOME:-$ROOT/home}
export MONO_IOMAP=all
RUN=/tmp/cybeza-site-$PORT
if [ -z "$NO_BUILD" ]; then
    dotnet build "$ROOT/src/CYBEZA.csproj" -o "$ROOT/site/bin"
    "$ROOT/db/setup.sh"
fi
mkdir -p "$RUN"
cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    uwsgi_temp_path $RUN/uwsgi;
    scgi_temp_path $RUN/scgi;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/site;
        index Default.aspx;
        location / {
            fastcgi_pass 127.0.0.1:$((PORT + 1000));
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null' EXIT INT TERM
fastcgi-mono-server4 /applications=/:"$ROOT/site" /socket=tcp:127.0.0.1:$((PORT + 1000)) > "$RUN/mono.log" 2>&1 &
nginx -c "$RUN/nginx.conf" -g 'daemon off;' &
echo "Serving http://127.0.0.1:$PORT/ (TALDAVEL_HOME=$TALDAVEL_HOME)"
wait
