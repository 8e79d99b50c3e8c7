#!/usr/bin/env bash
# Starts the project's private PostgreSQL 15 cluster on 127.0.0.1:$PGPORT (default 54329) and
# creates each database db/<name>/ anew from that folder's .sql files, loaded in name order.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${PGPORT:-54329}
data=${PGDATA_DIR:-${TMPDIR:-/tmp}/workflow-pgdata-$port}
bin=/usr/lib/postgresql/15/bin
if [ ! -x "$bin/initdb" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 >/dev/null
fi
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if [ ! -s "$data/PG_VERSION" ]; then
  mkdir -p "$data"
  [ "$(id -u)" = 0 ] && chown postgres "$data"
  as_pg "$bin/initdb" -D "$data" -A trust -U postgres -E UTF8 >/dev/null
fi
if ! as_pg "$bin/pg_ctl" -D "$data" status >/dev/null 2>&1; then
  as_pg "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w -o "-p $port -c listen_addresses=127.0.0.1 -k $data" start >/dev/null
fi
for dir in "$here"/*/; do
  [ -d "$dir" ] || continue
  name=$(basename "$dir")
  psql -h 127.0.0.1 -p "$port" -U postgres -q -d postgres -c "DROP DATABASE IF EXISTS $name WITH (FORCE)" -c "CREATE DATABASE $name"
  for f in "$dir"*.sql; do
    [ -e "$f" ] && psql -h 127.0.0.1 -p "$port" -U postgres -q -d "$name" -v ON_ERROR_STOP=1 -f "$f" >/dev/null
  done
done
echo "PostgreSQL on 127.0.0.1:$port"
