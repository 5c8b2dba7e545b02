#!/bin/bash
# Starts the server on this machine: the local database, the stand-in data repository and the
# development certificate, with the settings pointed at them.
set -e
cd "$(dirname "$0")"
bash sql/db-up.sh gameserver
export REMOTE_URL=${REMOTE_URL:-/tmp/gameserver-data.git}
bash stubs/make-remote.sh "$REMOTE_URL"
dotnet dev-certs https
export SQL_URL="Host=127.0.0.1;Port=5432;Username=manager;Password=manager;Database=gameserver"
export EXCEL_SQL_URL="$SQL_URL"
export GIT_AUTHOR_NAME=server GIT_AUTHOR_EMAIL=server@localhost
export GIT_COMMITTER_NAME=server GIT_COMMITTER_EMAIL=server@localhost
exec dotnet run --project src
