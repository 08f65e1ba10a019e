#!/bin/bash
# Builds the site, starts PostgreSQL with the schema (db/start.sh), then fastcgi-mono-server4
# serving web/ on 127.0.0.1:9000 and nginx in front of it on 127.0.0.1:8080.
set -e
cd "$(dirname "$0")"
dotnet build src/WASite.csproj
bash db/start.sh
mkdir -p run
nohup fastcgi-mono-server4 /applications=/:"$PWD/web" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
nginx -p "$PWD/" -c nginx.conf
echo "The site is at http://127.0.0.1:8080/"
