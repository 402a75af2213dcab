#!/bin/bash
# Starts what ZalreDex talks to on this machine, each on 127.0.0.1, if not yet running:
# PostgreSQL (Debian's), the SQL Server stand-in (stubs/SqlServer) on 1433 and the SMTP
# server (Debian's python3-aiosmtpd) on 2525, which keeps every message in /tmp/zalredex/correo,
# the company's web service stand-in (stubs/WebServiceVale) on 8088, and the FTP server
# (Debian's python3-pyftpdlib) on 2121, user sav, password sav123, serving /tmp/zalredex/ftp.
set -e
cd "$(dirname "$0")/.."
mkdir -p /tmp/zalredex
espera() { for i in $(seq 1 60); do (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.5; done; echo "port $1 did not open"; return 1; }
if ! (echo > /dev/tcp/127.0.0.1/5432) 2>/dev/null; then
  pg_ctlcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main start
  espera 5432
fi
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='sav'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE ROLE sav LOGIN SUPERUSER PASSWORD 'sav'\""
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo -o stubs/SqlServer/bin/out > /dev/null
dotnet build stubs/WebServiceVale/WebServiceVale.csproj -v q -nologo -o stubs/WebServiceVale/bin/out > /dev/null
if ! (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null; then
  nohup dotnet stubs/SqlServer/bin/out/SqlServer.dll --port 1433 > /tmp/zalredex/sqlserver.log 2>&1 &
  espera 1433
fi
if ! (echo > /dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox /tmp/zalredex/correo > /tmp/zalredex/smtp.log 2>&1 &
  espera 2525
fi
if ! (echo > /dev/tcp/127.0.0.1/8088) 2>/dev/null; then
  nohup dotnet stubs/WebServiceVale/bin/out/WebServiceVale.dll > /tmp/zalredex/webservicevale.log 2>&1 &
  espera 8088
fi
if ! (echo > /dev/tcp/127.0.0.1/2121) 2>/dev/null; then
  mkdir -p /tmp/zalredex/ftp/enviados
  nohup /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d /tmp/zalredex/ftp -u sav -P sav123 > /tmp/zalredex/ftp.log 2>&1 &
  espera 2121
fi
