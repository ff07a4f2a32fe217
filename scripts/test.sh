#!/usr/bin/env bash
# The test command: builds, creates the test database with the program's own installer on a fresh private MariaDB
# (scripts/db.sh in .testrun/harness/db; scripts/install.sh lays the site out in .testrun/harness/site), hands the
# tests the FlowConnection string the installer wrote (App.config and web.config beside the test assembly read
# Web.Live.config), runs the tests and stops the server. Arguments go to dotnet test (e.g. --filter Db).
set -u
root=$(cd "$(dirname "$0")/.." && pwd); cd "$root"
export MONO_IOMAP=all
scripts/deps.sh || exit 1
run=$root/.testrun/harness; out=$root/tests/Flow.Tests/bin/Debug/net48
stop() {
  local pid; pid=$(cat "$run/db/mysqld.pid" 2>/dev/null) || return 0
  scripts/db.sh stop "$run/db"
  while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
}
stop; rm -rf "$root/.testrun"
dotnet build Flow.sln || exit 1
trap stop EXIT
port=$(scripts/db.sh start "$run/db") && scripts/install.sh "$run/site" "$port" flowtest || exit 1
cp "$run/site/Configurations/Web.Live.config" "$out/Web.Live.config" && cp tests/Flow.Tests/App.config "$out/web.config"
dotnet test tests/Flow.Tests --no-build "$@" 2>&1 | tee "$run/test.log"; rc=${PIPESTATUS[0]}
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+), Skipped: +([0-9]+).*/\2 passed, \1 failed, \3 skipped/p' "$run/test.log"
exit $rc
