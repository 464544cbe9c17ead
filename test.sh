#!/bin/bash
# Installs Mono, MariaDB and PostgreSQL from Debian's packages, starts both databases with the
# shipped schema, builds the three parts and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
if ! dpkg -s mono-complete mariadb-server postgresql >/dev/null 2>&1; then
	apt-get update -qq
	apt-get install -y -qq mono-complete mariadb-server postgresql >/dev/null
fi
service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS regeximporter;
	CREATE USER IF NOT EXISTS 'regeximporter'@'localhost' IDENTIFIED BY 'regeximporter';
	GRANT ALL ON regeximporter.* TO 'regeximporter'@'localhost';"
mysql regeximporter < DataImport/people.sql
service postgresql start
su postgres -c psql >/dev/null <<'SQL'
SELECT 'CREATE ROLE regeximporter LOGIN PASSWORD ''regeximporter''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'regeximporter')\gexec
SELECT 'CREATE DATABASE regeximporter OWNER regeximporter' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'regeximporter')\gexec
SQL
PGPASSWORD=regeximporter psql -q -h localhost -U regeximporter regeximporter -f DataImport/people.sql
dotnet test tests/Tests.csproj
