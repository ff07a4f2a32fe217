#!/usr/bin/env bash
# Lays the built site out into RUNDIR/site (as an install does, so tracked files never change), starts the private
# MariaDB in RUNDIR/db and runs the program's own installer (Flow.FlowCode.Installer.InstallConfig) on it. The first
# run creates the database and writes the FlowConnection string into RUNDIR/site/Configurations/Web.Live.config; later
# runs take the update path. Prints the site folder.   scripts/install.sh RUNDIR [DBNAME]
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
run=$(mkdir -p "$1" && cd "$1" && pwd); dbname=${2:-flow}
site=$run/site
[ -f "$root/001_Flow/src/bin/Flow.dll" ] || { echo "build first: dotnet build Flow.sln" >&2; exit 1; }
port=$("$root/scripts/db.sh" start "$run/db")
mkdir -p "$site"
tar -C "$root/001_Flow/src" --exclude='*.cs' --exclude=./obj -cf - . | tar -C "$site" -xf -
mkdir -p "$site/App_Data"
host=$run/InstallHost.exe
[ "$host" -nt "$root/scripts/InstallHost.cs" ] ||
  mono-csc -nologo -out:"$host" -r:System.Configuration.Install.dll "$root/scripts/InstallHost.cs" >/dev/null
rm -f "$site/Uploads/InstallReport.htm"
MONO_IOMAP=all mono "$host" "$site/bin/Flow.dll" "DBIP=127.0.0.1:$port" DBLOGIN=flow DBPASS=flowpass "DBNAME=$dbname" \
  "INSTALLLOCATION=$site" TARGETSITE=/LM/W3SVC/1 TARGETVDIR= PRIMARY=1 PRODUCT=B >&2
[ -f "$site/Uploads/InstallReport.htm" ] || { echo "installer wrote no report" >&2; exit 1; }
echo "$site"
