#!/usr/bin/env bash
# Creates the database "accolades" and its login on the local MariaDB (run as root, which signs
# in to MariaDB through its socket), then loads the schema and the procedures of db/.
# Run it again for a fresh database.
set -euo pipefail
cd "$(dirname "$0")"
mariadb -uroot <<'SQL'
DROP DATABASE IF EXISTS accolades;
CREATE DATABASE accolades CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'accolades'@'localhost' IDENTIFIED BY 'accolades';
CREATE USER IF NOT EXISTS 'accolades'@'127.0.0.1' IDENTIFIED BY 'accolades';
GRANT ALL PRIVILEGES ON accolades.* TO 'accolades'@'localhost';
GRANT ALL PRIVILEGES ON accolades.* TO 'accolades'@'127.0.0.1';
SQL
# The procedures take values as SQL Server did: an empty string given for a number is 0.
cat schema/*.sql procedures/*.sql | mariadb -uroot --init-command="SET sql_mode = 'NO_ENGINE_SUBSTITUTION'" accolades
echo "database accolades loaded"
