#!/bin/sh
# Stands in for the database server: starts PostgreSQL 15 (the Debian package) with a data directory of its
# own, listening on 127.0.0.1 only, creates the user and the database and loads schema.sql (the catalog views,
# the debugger's server procedures and the sample schema). Safe to run again: it starts what is not running
# and reloads schema.sql, keeping the state tables.
# Settings (environment): DB2SERVER_PORT (50000), DB2SERVER_DATABASE (sample), DB2SERVER_USER (db2admin),
# DB2SERVER_DATA (/tmp/db2server/data). Stop it with: $0 stop
set -e
PORT=${DB2SERVER_PORT:-50000}
DB=${DB2SERVER_DATABASE:-sample}
DBUSER=${DB2SERVER_USER:-db2admin}
DATA=${DB2SERVER_DATA:-/tmp/db2server/data}
BIN=/usr/lib/postgresql/15/bin
HERE=$(cd "$(dirname "$0")" && pwd)

RUN=""
if [ "$(id -u)" = 0 ]; then
    RUN="runuser -u postgres --"
    mkdir -p "$DATA"
    chown postgres "$DATA" "$(dirname "$DATA")"
else
    mkdir -p "$DATA"
fi
if [ "$1" = stop ]; then
    $RUN "$BIN/pg_ctl" -D "$DATA" -m fast stop
    exit 0
fi
if [ ! -f "$DATA/PG_VERSION" ]; then
    $RUN "$BIN/initdb" -D "$DATA" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
fi
if ! $RUN "$BIN/pg_ctl" -D "$DATA" status >/dev/null 2>&1; then
    $RUN "$BIN/pg_ctl" -D "$DATA" -l "$DATA/../server.log" -w \
        -o "-c listen_addresses=127.0.0.1 -p $PORT -k $DATA" start >/dev/null
fi

psql() { $RUN "$BIN/psql" -h 127.0.0.1 -p "$PORT" -U postgres -X -q -v ON_ERROR_STOP=1 "$@"; }
psql -d postgres -v u="$DBUSER" -v d="$DB" <<'SQL'
SELECT NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'u') AS need_role,
       NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = :'d') AS need_db \gset
\if :need_role
CREATE ROLE :"u" LOGIN;
\endif
\if :need_db
CREATE DATABASE :"d" OWNER :"u";
\endif
SQL
psql -d "$DB" -v u="$DBUSER" -f - < "$HERE/schema.sql"
echo "db2server: PostgreSQL on 127.0.0.1:$PORT, database $DB, user $DBUSER"
