#!/bin/bash
# Starts the local PostgreSQL (Debian's package, installed when missing), creates role manager
# and the database named by $1 (default gameserver), and loads sql/gamedb.sql into a new one.
set -e
db=${1:-gameserver}
here=$(cd "$(dirname "$0")" && pwd)

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main
fi
read -r version cluster port status _ <<< "$(pg_lsclusters -h | head -1)"
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start

as_postgres() { runuser -u postgres -- psql -p "$port" -v ON_ERROR_STOP=1 -qtA "$@"; }
for i in $(seq 30); do as_postgres -c 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done

if [ -z "$(as_postgres -c "SELECT 1 FROM pg_roles WHERE rolname = 'manager'")" ]; then
    as_postgres -c "CREATE ROLE manager LOGIN PASSWORD 'manager'"
fi
# The name goes in as a psql variable, which psql quotes, and not as text of the statement.
if [ -z "$(echo "SELECT 1 FROM pg_database WHERE datname = :'db'" | as_postgres -v db="$db")" ]; then
    echo 'CREATE DATABASE :"db" OWNER manager' | as_postgres -v db="$db"
    PGPASSWORD=manager psql -h 127.0.0.1 -p "$port" -U manager -d "$db" -v ON_ERROR_STOP=1 -q -f "$here/gamedb.sql"
fi
