#!/usr/bin/env bash
# Private MariaDB for the tests and the start command: its own data folder, 127.0.0.1, a free port.
#   scripts/db.sh start DIR   -> starts (or finds) the server; prints its port
#   scripts/db.sh stop DIR
set -eu
cmd=$1; dir=$(mkdir -p "$2" && cd "$2" && pwd)
sock=$dir/mysqld.sock
case $cmd in
start)
  if [ -f "$dir/port" ] && mariadb -S "$sock" -uroot -e 'select 1' >/dev/null 2>&1; then cat "$dir/port"; exit 0; fi
  if [ ! -d "$dir/data/mysql" ]; then
    mysql_install_db --datadir="$dir/data" --user=root --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
  fi
  port=$(python3 -c 'import socket;s=socket.socket();s.bind(("127.0.0.1",0));print(s.getsockname()[1])')
  echo "$port" > "$dir/port"
  nohup mariadbd --datadir="$dir/data" --user=root --socket="$sock" --port="$port" --bind-address=127.0.0.1 \
    --pid-file="$dir/mysqld.pid" --log-error="$dir/mysqld.err" --lower-case-table-names=1 >/dev/null 2>&1 &
  for i in $(seq 1 60); do mariadb -S "$sock" -uroot -e 'select 1' >/dev/null 2>&1 && break; sleep 0.5; done
  mariadb -S "$sock" -uroot -e "CREATE USER IF NOT EXISTS 'flow'@'127.0.0.1' IDENTIFIED BY 'flowpass';
    CREATE USER IF NOT EXISTS 'flow'@'localhost' IDENTIFIED BY 'flowpass';
    GRANT ALL ON *.* TO 'flow'@'127.0.0.1' WITH GRANT OPTION; GRANT ALL ON *.* TO 'flow'@'localhost' WITH GRANT OPTION;"
  echo "$port" ;;
stop)
  [ -f "$dir/mysqld.pid" ] && kill "$(cat "$dir/mysqld.pid")" 2>/dev/null || true ;;
esac
