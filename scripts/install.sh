#!/usr/bin/env bash
# Runs the program's own installer (Flow.FlowCode.Installer.InstallConfig) as an installer host does, against the
# private MariaDB on 127.0.0.1:DBPORT (scripts/db.sh, user flow). First it lays the built site out into SITE, the
# install folder (an ignored folder: the installer's writes stay there, tracked files never change). On a server
# without the database it creates it (db/new/talmevia_NEW.sql); otherwise it takes the update path. It writes the
# FlowConnection string into SITE/Configurations/Web.Live.config and the report into SITE/Uploads/InstallReport.htm.
#   scripts/install.sh SITE DBPORT [DBNAME (flow)]      prints the report's headline
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
site=$(mkdir -p "$1" && cd "$1" && pwd); dbport=$2; dbname=${3:-flow}
[ -f "$root/Flow/src/bin/Flow.dll" ] || { echo "install.sh: build first (dotnet build Flow.sln)" >&2; exit 1; }
mkdir -p "$site/App_Data" "$site/Uploads"
tar -C "$root/Flow/src" --exclude='*.cs' --exclude=./obj -cf - . | tar -C "$site" -xf -
host=$site/App_Data/InstallHost.exe
[ "$host" -nt "$root/scripts/InstallHost.cs" ] ||
  mono-csc -nologo -out:"$host" -r:System.Configuration.Install.dll "$root/scripts/InstallHost.cs" >/dev/null
rm -f "$site/Uploads/InstallReport.htm"
MONO_IOMAP=all mono "$host" "$site/bin/Flow.dll" "DBIP=127.0.0.1:$dbport" DBLOGIN=flow DBPASS=flowpass "DBNAME=$dbname" \
  "INSTALLLOCATION=$site" TARGETSITE=/LM/W3SVC/1 TARGETVDIR= PRIMARY=1 PRODUCT=B >&2
[ -f "$site/Uploads/InstallReport.htm" ] || { echo "install.sh: the installer wrote no report" >&2; exit 1; }
# On Windows the installer's web.config (from web.config.live) replaces Web.config; here they differ in case only.
[ ! -f "$site/web.config" ] || rm -f "$site/Web.config"
grep -o '<h1>[^<]*</h1>' "$site/Uploads/InstallReport.htm" | sed 's/<[^>]*>//g'
