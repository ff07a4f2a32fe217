#!/usr/bin/env bash
# Starts the Flow web site: builds, starts a private MariaDB, installs the database on first start,
# lays Flow/src out into RUN/site (the install folder; the installer's writes stay there) and
# serves it with fastcgi-mono-server4 behind nginx on http://127.0.0.1:PORT/.
#   scripts/start.sh             foreground; Ctrl-C (or scripts/stop.sh) ends what it started
# Settings (environment): FLOW_PORT (8080), FLOW_RUN (run folder, default .run), FLOW_NOBUILD=1 skips the build.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
port=${FLOW_PORT:-8080}
run=$(mkdir -p "${FLOW_RUN:-$root/.run}" && cd "${FLOW_RUN:-$root/.run}" && pwd)
site=$run/site
export MONO_IOMAP=all
"$root/scripts/deps.sh"

[ "${FLOW_NOBUILD:-}" = 1 ] || dotnet build "$root/Flow/Flow.csproj" -nologo -v q
trap '"$root/scripts/stop.sh"' EXIT; trap 'exit 130' INT TERM
dbport=$("$root/scripts/db.sh" start "$run/db" | tail -1)

# Lay the current tree out (Web.config included); the installer's connection file, Uploads and App_Data stay.
rsync -a --delete --exclude '*.cs' --exclude obj --exclude /Uploads --exclude /App_Data \
  --exclude /Configurations/Web.Live.config "$root/Flow/src/" "$site/"

# First start: the program's installer (scripts/install.sh) creates the database "flow" and writes the
# FlowConnection string into $site/Configurations/Web.Live.config. Later starts find both.
[ -f "$site/Configurations/Web.Live.config" ] && mariadb -S "$run/db/mysqld.sock" -uroot -e 'use flow' 2>/dev/null ||
  "$root/scripts/install.sh" "$site" "$dbport" flow >/dev/null
# MariaDB may come back on another port: the stored connection string follows it.
sed -i "s/server=127\.0\.0\.1;port=[0-9]*;/server=127.0.0.1;port=$dbport;/" "$site/Configurations/Web.Live.config"

fcport=$(python3 -c 'import socket;s=socket.socket();s.bind(("127.0.0.1",0));print(s.getsockname()[1])')
mkdir -p "$run/nginx"
cat > "$run/nginx/nginx.conf" <<EOF
daemon off;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 256; }
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body; fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy; uwsgi_temp_path $run/nginx/uwsgi; scgi_temp_path $run/nginx/scgi;
  include /etc/nginx/mime.types;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      fastcgi_pass 127.0.0.1:$fcport;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
EOF
(cd "$run" && exec fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcport >"$run/fastcgi.log" 2>&1) &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx/nginx.conf" >"$run/nginx/stdout.log" 2>&1 &
echo $! > "$run/nginx.pid"
echo "Flow: http://127.0.0.1:$port/"
wait
