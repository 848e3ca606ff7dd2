#!/usr/bin/env bash
# Builds the site and serves it on Mono (fastcgi-mono-server4 behind nginx) with PostgreSQL and the
# stand-in hosts.
#   ./run.sh test    install what is missing, start everything on a fresh database, run the tests, stop
#   ./run.sh start   the same without the tests: http://127.0.0.1:8080/ until Ctrl-C
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
RUN=/tmp/school-site
export MONO_IOMAP=all

install_missing() {
    local need=()
    for p in mono-devel mono-fastcgi-server4 nginx-light libgdiplus fonts-wqy-microhei postgresql; do
        dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
    done
    if [ ${#need[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
    fi
}

start_database() {
    local ver
    ver=$(ls /etc/postgresql | sort -n | tail -1)
    pg_ctlcluster "$ver" main start 2>/dev/null || true
    su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
drop database if exists enterprise;
drop role if exists school;
create role school login password 'school';
create database enterprise owner school;
alter database enterprise set search_path = dbo, public;
SQL
    PGPASSWORD=school psql -q -h 127.0.0.1 -U school -d enterprise -v ON_ERROR_STOP=1 \
        -f stubs/sqlserver.sql -f db/schema.sql 2>&1 | grep -v NOTICE || true
}

build() {
    dotnet build Web.csproj -nologo -v q
    dotnet build stubs/Hosts/Hosts.csproj -nologo -v q
}

start_hosts() {
    mkdir -p "$RUN"
    mono stubs/Hosts/bin/Debug/net48/Hosts.exe "$ROOT/stubs/keys" > "$RUN/hosts.log" 2>&1 &
    echo $! > "$RUN/hosts.pid"
    for _ in $(seq 1 30); do
        curl -s -o /dev/null http://127.0.0.1:8081/ && return 0
        sleep 1
    done
    echo "the stand-in hosts did not start; see $RUN/hosts.log" >&2
    return 1
}

start_site() {
    mkdir -p "$RUN"
    sed "s|@ROOT@|$ROOT|g; s|@RUN@|$RUN|g" > "$RUN/nginx.conf" <<'CONF'
daemon on;
pid @RUN@/nginx.pid;
error_log @RUN@/nginx-error.log;
events {}
http {
    access_log @RUN@/nginx-access.log;
    client_body_temp_path @RUN@;
    server {
        listen 127.0.0.1:8080;
        root @ROOT@/web;
        location / {
            index Default.aspx;
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
        }
    }
}
CONF
    fastcgi-mono-server4 /applications=/:"$ROOT/web" /socket=tcp:127.0.0.1:9000 > "$RUN/fastcgi.log" 2>&1 &
    echo $! > "$RUN/fastcgi.pid"
    nginx -c "$RUN/nginx.conf"
    # The first request starts the application (Application_Start) and compiles the markup.
    for _ in $(seq 1 60); do
        curl -sf -o /dev/null -m 120 http://127.0.0.1:8080/SysErr.aspx && return 0
        sleep 2
    done
    echo "the site did not start; see $RUN/fastcgi.log" >&2
    return 1
}

stop_all() {
    [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    for p in fastcgi hosts; do
        [ -f "$RUN/$p.pid" ] && kill "$(cat "$RUN/$p.pid")" 2>/dev/null || true
    done
    rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid" "$RUN/hosts.pid"
}

case "${1:-}" in
    test|start)
        install_missing
        stop_all
        trap stop_all EXIT
        start_database
        build
        start_hosts
        start_site
        if [ "$1" = test ]; then
            dotnet test tests/Tests.csproj -nologo
        else
            echo "serving http://127.0.0.1:8080/ (Ctrl-C stops)"
            wait
        fi
        ;;
    *)
        echo "usage: $0 test|start" >&2
        exit 2
        ;;
esac
