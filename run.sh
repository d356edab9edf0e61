#!/usr/bin/env bash
# Installs, builds, starts, stops and tests Security on Debian.
#   ./run.sh start   installs what is missing, builds, starts PostgreSQL with the schemas,
#                    stubs/SqlServer, the site and stubs/DocumentTypesService (fastcgi-mono-server4
#                    behind nginx on 127.0.0.1:$SITE_PORT) and prints the URL of Test.aspx
#   ./run.sh stop    stops what start started
#   ./run.sh test    start, every test, stop
# Settings: SITE_PORT (8080) and FASTCGI_PORT (9001); stubs/SqlServer/settings.json holds the
# stand-in's port and its PostgreSQL database.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
SITE=$ROOT/003_HybridUploaderWeb/src
SITE_PORT=${SITE_PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9001}
export MONO_EVENTLOG_TYPE=local:$RUN/eventlog

install() {
    local missing=() package
    for package in mono-complete mono-fastcgi-server4 nginx-light postgresql; do
        dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
    done
    if ((${#missing[@]})); then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
    fi
}

build() {
    dotnet build Security.sln -nologo -v q
}

wait_for_port() {
    local i
    for i in $(seq 1 120); do
        (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.5
    done
    echo "nothing answers on port $1" >&2
    return 1
}

start_database() {
    local version
    version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
    [ -d "/etc/postgresql/$version/main" ] || pg_createcluster "$version" main
    if ! pg_ctlcluster "$version" main status >/dev/null 2>&1; then
        pg_ctlcluster "$version" main start
        echo "$version" > "$RUN/postgresql.started"
    fi
    wait_for_port 5432
    # The tests start from a new database, made from the schemas as they are now.
    [ -n "${FRESH_DATABASE:-}" ] && su postgres -c "psql -q -c 'DROP DATABASE IF EXISTS security'"
    if [ -z "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'security'\"")" ]; then
        su postgres -c "psql -q -c \"DROP ROLE IF EXISTS security\" -c \"CREATE ROLE security LOGIN PASSWORD 'security'\" -c \"CREATE DATABASE security OWNER security\""
        for schema in 001_Utils/sql/Security.sql 003_HybridUploaderWeb/sql/Documents.sql; do
            PGPASSWORD=security psql -h localhost -U security -d security -q -v ON_ERROR_STOP=1 -f "$schema"
        done
    fi
}

start() {
    install
    build
    stop
    mkdir -p "$RUN/eventlog" "$RUN/nginx"
    start_database

    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll > "$RUN/sqlserver.log" 2>&1 &
    echo $! > "$RUN/sqlserver.pid"
    wait_for_port "$(sed -n 's/.*"Port": *\([0-9]*\).*/\1/p' stubs/SqlServer/settings.json)"

    # The site's relative upload folders (Path.Customer) are taken from this working folder.
    (cd "$SITE" && exec fastcgi-mono-server4 "/applications=/:$SITE,/DocumentTypesService:$ROOT/stubs/DocumentTypesService" \
        "/socket=tcp:127.0.0.1:$FASTCGI_PORT" > "$RUN/fastcgi.log" 2>&1) &
    echo $! > "$RUN/fastcgi.pid"
    wait_for_port "$FASTCGI_PORT"

    cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx/error.log;
events {}
http {
    access_log off;
    client_max_body_size 16m;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    server {
        listen 127.0.0.1:$SITE_PORT;
        root $SITE;
        location /DocumentTypesService/ {
            root $ROOT/stubs;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF
    nginx -c "$RUN/nginx.conf"
    wait_for_port "$SITE_PORT"
    echo "Test.aspx: http://127.0.0.1:$SITE_PORT/Test.aspx"
}

stop() {
    local name
    [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    for name in fastcgi sqlserver; do
        if [ -f "$RUN/$name.pid" ]; then
            pkill -P "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
    if [ -f "$RUN/postgresql.started" ]; then
        pg_ctlcluster "$(cat "$RUN/postgresql.started")" main stop || true
        rm -f "$RUN/postgresql.started"
    fi
}

run_tests() {
    FRESH_DATABASE=1 start
    trap stop EXIT
    SITE_URL=http://127.0.0.1:$SITE_PORT dotnet test tests/Security.Tests.csproj --no-build -nologo
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    test) run_tests ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
