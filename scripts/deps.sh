#!/usr/bin/env bash
# Installs the Debian packages the build, the tests and the start need, where they are missing.
set -eu
need=""
for pair in mono:mono-complete fastcgi-mono-server4:mono-fastcgi-server4 nginx:nginx-light mariadbd:mariadb-server \
            xvfb-run:xvfb rsync:rsync curl:curl openssl:openssl slapd:slapd; do
  command -v "${pair%%:*}" >/dev/null 2>&1 || [ -x "/usr/sbin/${pair%%:*}" ] || need="$need ${pair#*:}"
done
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
