#!/usr/bin/env bash
# Starts the SQL Server stand-in: a private PostgreSQL cluster holding the repository database (sql/*.sql) and the
# TDS listener (SqlServerStandIn.csproj) that System.Data.SqlClient connects to on 127.0.0.1.
#   start.sh [start]   (re)load the repository and (re)start the listener; a second run starts over cleanly
#   start.sh keep      the same, but a repository that a previous start loaded is kept with its data
#   start.sh stop      stop the listener and the PostgreSQL cluster
# Settings (environment, with defaults):
#   SQLSERVER_STANDIN_PORT=14330  SQLSERVER_STANDIN_DATABASE=MelretroCWFRepository
#   SQLSERVER_STANDIN_USER=sa     SQLSERVER_STANDIN_PASSWORD=StandIn#Passw0rd
#   SQLSERVER_STANDIN_DIR=/tmp/sqlserver-standin-<port>   (PostgreSQL data, socket, logs, pid file)
# Connection string for clients: "Data Source=127.0.0.1,<port>;Initial Catalog=<database>;User ID=<user>;Password=<password>"
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
PORT=${SQLSERVER_STANDIN_PORT:-14330}
DB=${SQLSERVER_STANDIN_DATABASE:-MelretroCWFRepository}
LOGIN=${SQLSERVER_STANDIN_USER:-sa}
PASSWORD=${SQLSERVER_STANDIN_PASSWORD:-StandIn#Passw0rd}
STATE=${SQLSERVER_STANDIN_DIR:-/tmp/sqlserver-standin-$PORT}
PGPORT=$((PORT + 40000))
PGDATA=$STATE/pgdata
SOCK=$STATE/socket
PIDFILE=$STATE/listener.pid

[[ $DB =~ ^[A-Za-z0-9_]+$ ]] || { echo "database name must be letters, digits and _" >&2; exit 2; }

as_pg() {   # PostgreSQL refuses to run as root: use the postgres account then
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

pgbin() {
  local d
  d=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1)
  [ -n "$d" ] && echo "$d"
}

stop_listener() {
  if [ -f "$PIDFILE" ]; then
    local pid
    pid=$(cat "$PIDFILE")
    if kill -0 "$pid" 2>/dev/null && grep -q SqlServerStandIn "/proc/$pid/cmdline" 2>/dev/null; then
      kill "$pid"
      for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    fi
    rm -f "$PIDFILE"
  fi
}

stop_postgres() {
  local bin
  bin=$(pgbin) || return 0
  if [ -f "$PGDATA/postmaster.pid" ]; then as_pg "$bin/pg_ctl" -D "$PGDATA" -m fast -w stop >/dev/null || true; fi
}

case "${1:-start}" in
  stop)
    stop_listener
    stop_postgres
    echo "SQL Server stand-in on port $PORT stopped."
    exit 0
    ;;
  start|keep) ;;
  *) echo "usage: $0 [start|keep|stop]" >&2; exit 2 ;;
esac

# 1. PostgreSQL (Debian package), installed only when missing.
if ! BIN=$(pgbin) || [ ! -x "$BIN/initdb" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
  BIN=$(pgbin)
fi

# 2. The private cluster (Unix socket only), created once and started when not running.
stop_listener
mkdir -p "$STATE" "$SOCK"
if [ "$(id -u)" = 0 ]; then chown postgres "$STATE" "$SOCK"; fi
if [ ! -f "$PGDATA/PG_VERSION" ]; then
  as_pg "$BIN/initdb" -D "$PGDATA" -U postgres -A trust -E UTF8 --locale=C.UTF-8 >"$STATE/initdb.log"
fi
if ! as_pg "$BIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
  as_pg "$BIN/pg_ctl" -D "$PGDATA" -l "$STATE/postgres.log" -w \
    -o "-p $PGPORT -k $SOCK -c listen_addresses=''" start >/dev/null
fi

# 3. The repository database, dropped and loaded anew (kept when it exists and "keep" is asked): schema first, then
#    the procedures.
psql() { as_pg env PGOPTIONS="-c client_min_messages=warning" "$BIN/psql" -h "$SOCK" -p "$PGPORT" -U postgres -X -q -v ON_ERROR_STOP=1 "$@"; }
if [ "${1:-start}" != keep ] || [ -z "$(psql -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$DB'")" ]; then
  psql -d postgres -c "DROP DATABASE IF EXISTS \"$DB\" WITH (FORCE)" -c "CREATE DATABASE \"$DB\""
  sqlfiles=("$here/sql/schema.sql")
  for f in "$here"/sql/*.sql; do [ "$f" = "$here/sql/schema.sql" ] || sqlfiles+=("$f"); done
  cat "${sqlfiles[@]}" | psql -d "$DB" -1 >"$STATE/load.log"
fi

# 4. The listener, built and started in the background.
dotnet build "$here/SqlServerStandIn.csproj" -c Release -nologo -v q -clp:ErrorsOnly >"$STATE/build.log" 2>&1 \
  || { cat "$STATE/build.log" >&2; exit 1; }
SQLSERVER_STANDIN_PASSWORD=$PASSWORD nohup dotnet "$here/bin/Release/SqlServerStandIn.dll" --port "$PORT" \
  --database "$DB" --user "$LOGIN" \
  --pg "Host=$SOCK;Port=$PGPORT;Username=postgres;Database=$DB;Timezone=UTC" \
  >"$STATE/listener.log" 2>&1 < /dev/null &
echo $! >"$PIDFILE"

for _ in $(seq 150); do
  if ! kill -0 "$(cat "$PIDFILE")" 2>/dev/null; then cat "$STATE/listener.log" >&2; exit 1; fi
  if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
    echo "SQL Server stand-in listening on 127.0.0.1,$PORT (database $DB, login $LOGIN); logs in $STATE."
    echo "Connection string: Data Source=127.0.0.1,$PORT;Initial Catalog=$DB;User ID=$LOGIN;Password=<password>"
    echo "Stop it with: $0 stop"
    exit 0
  fi
  sleep 0.2
done
echo "the listener did not accept connections within 30 s; see $STATE/listener.log" >&2
exit 1
