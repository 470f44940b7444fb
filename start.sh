#!/usr/bin/env bash
# Builds dbengine and serves it on http://127.0.0.1:8080/dbengine.asmx until interrupted,
# with the SQL Server stand-in of stubs/ on 127.0.0.1:1433.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
mkdir -p stubs/bin
mcs -r:Mono.Data.Sqlite -r:System.Data -out:stubs/bin/tds_server.exe stubs/tds_server.cs
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
mono stubs/bin/tds_server.exe src/deptdb.sql &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf -e stderr &
wait
