#!/usr/bin/env bash
# ./run.sh test   builds every part, starts the servers, runs the tests and stops the servers.
# ./run.sh start  builds, starts the web interface with all it needs and waits for Ctrl-C.
# The servers: MariaDB with the sample database (stubs/shop.sql), the background-service stand-in
# (stubs/Service) with its sample store, fastcgi-mono-server4 on the site folder
# PeldadorWebInterface, and nginx.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
DB_PORT=33950
SERVICE_PORT=33946
SITE_PORT=8946
FASTCGI_PORT=8947
export MONO_EVENTLOG_TYPE=local:$RUN/eventlog
PIDS=()

build() {
    dotnet build Tests/Tests.csproj -nologo -v q
    dotnet build ASP/App_global.asax.csproj -nologo -v q
    dotnet build stubs/Service/Service.csproj -nologo -v q
}

wait_for_port() {
    for _ in $(seq 120); do
        if (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null; then return 0; fi
        sleep 0.5
    done
    echo "nothing listens on port $1: see $RUN" >&2
    return 1
}

stop_servers() {
    for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
    wait 2>/dev/null || true
}

start_servers() {
    rm -rf "$RUN"
    mkdir -p "$RUN/eventlog" "$RUN/nginx"
    trap stop_servers EXIT
    mariadb-install-db --no-defaults --user=root --datadir="$RUN/db" --auth-root-authentication-method=normal > "$RUN/db-install.log"
    mariadbd --no-defaults --user=root --datadir="$RUN/db" --socket="$RUN/db.sock" --port=$DB_PORT \
        --bind-address=127.0.0.1 --sql-mode=MSSQL --pid-file="$RUN/db.pid" --log-error="$RUN/db.log" &
    PIDS+=($!)
    wait_for_port $DB_PORT
    mariadb --no-defaults --socket="$RUN/db.sock" -uroot < stubs/shop.sql

    mono stubs/Service/bin/Debug/PeldadorService.exe > "$RUN/service.log" 2>&1 &
    PIDS+=($!)
    wait_for_port $SERVICE_PORT

    fastcgi-mono-server4 /applications=/:"$ROOT/PeldadorWebInterface/" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
    PIDS+=($!)
    cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    server {
        listen 127.0.0.1:$SITE_PORT;
        root $ROOT/PeldadorWebInterface;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_index Default.aspx;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF
    nginx -c "$RUN/nginx.conf" -p "$RUN/nginx" &
    PIDS+=($!)
    wait_for_port $SITE_PORT
}

case "${1:-}" in
    test)
        build
        start_servers
        status=0
        mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
            Tests/bin/Debug/Tests.dll | tee "$RUN/tests.log" || status=$?
        awk -F'[:,] *' '/Total:/ { print "tests: " $2-$4-$6-$8 " passed, " $4+$6 " failed, " $8 " skipped" }' "$RUN/tests.log"
        exit $status
        ;;
    start)
        build
        start_servers
        echo "Web interface: http://127.0.0.1:$SITE_PORT/Default.aspx (Ctrl-C stops it)"
        wait
        ;;
    *)
        echo "usage: ./run.sh test | ./run.sh start" >&2
        exit 2
        ;;
esac
