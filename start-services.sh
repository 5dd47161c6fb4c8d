#!/usr/bin/env bash
# Installs and starts what ReliabilityReports needs on this machine: MariaDB (standing in for SQL Server)
# with the database `reliability` loaded from ReliabilityReports.sql, and pyftpdlib as the FTP server.
set -e
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null || ! /usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server python3-pyftpdlib
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS reliability;
  CREATE USER IF NOT EXISTS 'reliability'@'%' IDENTIFIED BY 'reliability';
  GRANT ALL ON \`reliability%\`.* TO 'reliability'@'%';"
mariadb reliability < src/ReliabilityReports-2010/ReliabilityReports.sql
if ! (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null; then
  mkdir -p /srv/reliability-ftp
  nohup /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d /srv/reliability-ftp \
    -u '<ftp-user>' -P '<ftp-password>' >/tmp/reliability-ftp.log 2>&1 &
  sleep 1
fi
