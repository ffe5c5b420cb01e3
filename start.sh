#!/usr/bin/env bash
# Starts the core services as they run here: builds them (dotnet build), starts the SQL Server stand-in that holds
# their repository (stubs/SqlServer/start.sh), then runs Melretro.CoreServices.exe as a service under Mono
# (mono-service) in the background, with the repository given on its command line.
#   start.sh [start]   start both; the core services answer at http://<host>:9292/MelretroCoreServices/v1; the
#                      repository that a previous start loaded is kept with its data (loaded when there is none)
#   start.sh reset     start both over a repository loaded anew (what was registered is gone)
#   start.sh stop      stop the core services (SIGTERM, which runs the service's OnStop) and the stand-in
# Settings (environment, with defaults): SQLSERVER_STANDIN_PORT=14330 (and the stand-in's other settings, see its
# start.sh), CORESERVICES_STATE=/tmp/coreservices (lock file with the process id, console output, the event log and
# the registry key the service writes its port and account to). The service's own settings are in
# Melretro.CoreServices/App.config (Melretro.CoreServices.exe.config); its log is in bin/Debug/Logs.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
STATE=${CORESERVICES_STATE:-/tmp/coreservices}
SQLPORT=${SQLSERVER_STANDIN_PORT:-14330}
DB=${SQLSERVER_STANDIN_DATABASE:-MelretroCWFRepository}
APP=$here/Melretro.CoreServices/bin/Debug
LOCK=$STATE/coreservices.lock

stop() {
  if [ -f "$LOCK" ]; then
    pid=$(head -n 1 "$LOCK")
    kill -TERM "$pid" 2>/dev/null || true
    for _ in $(seq 1 120); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
    rm -f "$LOCK"
  fi
  bash "$here/stubs/SqlServer/start.sh" stop
}

case "${1:-start}" in
  stop) stop; exit 0 ;;
  start) sqlmode=keep ;;
  reset) sqlmode=start ;;
  *) echo "usage: $0 [start|reset|stop]" >&2; exit 2 ;;
esac

[ -f "$LOCK" ] && { echo "The core services run already (process $(head -n 1 "$LOCK")); stop them with: $0 stop" >&2; exit 1; }
dotnet build "$here/Melretro.CoreServices/Melretro.CoreServices.csproj" -nologo -v q "-clp:ErrorsOnly;NoSummary"
bash "$here/stubs/SqlServer/start.sh" "$sqlmode"
# The registry key that the installer makes on Windows (HKLM\Software\Melretro\CWF) and a local event log.
mkdir -p "$STATE/registry/LocalMachine/software/melretro/cwf" "$STATE/eventlog"
MONO_IOMAP=all MONO_REGISTRY_PATH=$STATE/registry MONO_EVENTLOG_TYPE=local:$STATE/eventlog \
  nohup mono-service --no-daemon -l:"$LOCK" -d:"$APP" Melretro.CoreServices.exe -HOST:127.0.0.1,"$SQLPORT" -DATABASE:"$DB" \
  </dev/null >"$STATE/coreservices.out" 2>&1 &
port=$(sed -n '/name="ServicePort"/{n;s/.*<value>\([0-9]*\)<.*/\1/p}' "$APP/Melretro.CoreServices.exe.config")
url=http://127.0.0.1:$port/MelretroCoreServices/v1
for _ in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "$url/Version" || true)
  [ "$code" != 000 ] && break
  kill -0 $! 2>/dev/null || { cat "$STATE/coreservices.out" >&2; echo "The core services did not start; their log is in $APP/Logs" >&2; exit 1; }
  sleep 0.5
done
echo "Core services running (process $!): $url (sign in: $url/authenticate/basic/?emit_token=true)"
echo "Stop them and the SQL Server stand-in with: $0 stop"
