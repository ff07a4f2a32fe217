#!/usr/bin/env bash
# Stops what scripts/start.sh started (same FLOW_RUN folder): nginx, fastcgi-mono-server4, MariaDB.
root=$(cd "$(dirname "$0")/.." && pwd)
run=${FLOW_RUN:-$root/.run}
for p in "$run/nginx.pid" "$run/fastcgi.pid"; do
  [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null; rm -f "$p"
done
[ -d "$run/db" ] && "$root/scripts/db.sh" stop "$run/db"
exit 0
