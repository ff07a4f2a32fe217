#!/usr/bin/env bash
# The test command: builds, starts a fresh private MariaDB (.testrun/db), creates the test database with the program's
# own installer (scripts/install.sh, site laid out in .testrun/install), hands the tests the FlowConnection string the
# installer wrote (tests/Flow.Tests/App.config reads Web.Live.config beside the test assembly), runs the tests and
# stops the server. Arguments go to dotnet test (e.g. --filter Db).
set -u
root=$(cd "$(dirname "$0")/.." && pwd); cd "$root"
export MONO_IOMAP=all
scripts/deps.sh || exit 1
run=$root/.testrun; out=$root/tests/Flow.Tests/bin/Debug/net48
stop() {
  local pid; pid=$(cat "$run/db/mysqld.pid" 2>/dev/null) || return 0
  scripts/db.sh stop "$run/db"
  while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
}
stop; rm -rf "$run"
dotnet build Flow.sln || exit 1
trap stop EXIT
port=$(scripts/db.sh start "$run/db") && scripts/install.sh "$run/install" "$port" flowtest || exit 1
cp "$run/install/Configurations/Web.Live.config" "$out/Web.Live.config" && cp tests/Flow.Tests/App.config "$out/web.config"
dotnet test tests/Flow.Tests --no-build "$@"
