#!/usr/bin/env bash
# Builds the solution, starts the SQL Server stand-in that holds the repository (stubs/SqlServer/start.sh), runs the
# xunit tests (net48, through Mono), stops the stand-in; ends with the line "N passed, N failed". The stand-in runs on
# its own port (SQLSERVER_STANDIN_PORT, default 14331), so the tests' repository is not the one start.sh keeps.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1 SQLSERVER_STANDIN_PORT=${SQLSERVER_STANDIN_PORT:-14331}
dotnet build Melretro.slnx -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
bash stubs/SqlServer/start.sh >/dev/null || { echo "0 passed, 1 failed"; exit 1; }
trap 'bash stubs/SqlServer/start.sh stop >/dev/null' EXIT
out=$(mktemp)
dotnet test tests/Tests.csproj --no-build -nologo 2>&1 | tee "$out"
status=${PIPESTATUS[0]}
line=$(grep -E 'Failed: +[0-9]+, Passed: +[0-9]+' "$out" | tail -n 1)
failed=$(sed -E 's/.*Failed: +([0-9]+).*/\1/' <<<"$line")
passed=$(sed -E 's/.*Passed: +([0-9]+).*/\1/' <<<"$line")
rm -f "$out"
echo "${passed:-0} passed, ${failed:-1} failed"
[ "$status" -eq 0 ] && [ -n "$line" ]
