#!/bin/bash
# Starts the project's own PostgreSQL server on 127.0.0.1:5433 (data in /tmp/wa-pgdata; run as
# root) and creates the database "wa" from db/schema.sql when it is not there yet.
set -e
export PATH=/usr/lib/postgresql/15/bin:$PATH
data=/tmp/wa-pgdata
if [ ! -d $data ]; then
    mkdir -p $data && chown postgres $data
    su postgres -c "initdb -D $data -A trust -U postgres" >/dev/null
fi
su postgres -c "pg_ctl -D $data status" >/dev/null || su postgres -c "pg_ctl -D $data -o '-p 5433 -h 127.0.0.1 -k /tmp' -l $data/log -w start" >/dev/null
if [ -z "$(psql -h 127.0.0.1 -p 5433 -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'wa'")" ]; then
    psql -h 127.0.0.1 -p 5433 -U postgres -qc "CREATE DATABASE wa"
    psql -h 127.0.0.1 -p 5433 -U postgres -d wa -q -v ON_ERROR_STOP=1 -f "$(dirname "$0")/schema.sql"
fi
