#!/bin/bash
# Starts the database and the service at http://127.0.0.1:8080/Service1.asmx
set -e
cd "$(dirname "$0")"
service mariadb start
mariadb -e 'use evisa' 2>/dev/null || mariadb < src/evisa.sql
dotnet build src/EVisaService.csproj
nginx -p "$PWD" -c nginx.conf -s stop 2>/dev/null || true
pkill -f "fastcgi-mono-server4.exe /applications=/:$PWD/src" || true
nohup fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9000 > /tmp/evisa-fastcgi.log 2>&1 &
nginx -p "$PWD" -c nginx.conf
for i in $(seq 60); do curl -sf -o /dev/null 'http://127.0.0.1:8080/Service1.asmx?wsdl' && exit 0; sleep 1; done; exit 1
