#!/bin/bash
# Installs Mono and MariaDB from Debian's packages, starts MariaDB with the shipped schema,
# builds the three parts and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
if ! dpkg -s mono-complete mariadb-server >/dev/null 2>&1; then
	apt-get update -qq
	apt-get install -y -qq mono-complete mariadb-server >/dev/null
fi
service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS regeximporter;
	CREATE USER IF NOT EXISTS 'regeximporter'@'localhost' IDENTIFIED BY 'regeximporter';
	GRANT ALL ON regeximporter.* TO 'regeximporter'@'localhost';"
mysql regeximporter < 001_DataImport/people.sql
dotnet test tests/Tests.csproj
