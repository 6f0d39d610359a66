#!/usr/bin/env bash
# Starts the program with all it needs: MariaDB (started if it is not running), a freshly loaded
# database (db/load.sh), then the host of stubs/Host, which serves the three services and runs the
# SMTP and SMS stand-ins. Runs until stopped (Ctrl-C).
set -euo pipefail
cd "$(dirname "$0")"
mariadb-admin -uroot status > /dev/null 2>&1 || service mariadb start
db/load.sh
dotnet build stubs/Host/Host.csproj -nologo -v q
export MONO_IOMAP=all
exec mono src/bin/Host.exe
