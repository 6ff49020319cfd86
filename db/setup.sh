#!/bin/bash
# (Re)creates the cybeza MariaDB database and loads schema.sql and seed.sql.
set -e
DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"

if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 1 60); do
    mariadb-admin ping >/dev/null 2>&1 && break
    sleep 1
  done
  mariadb-admin ping >/dev/null
fi

mariadb -u root <<'SQL'
DROP DATABASE IF EXISTS cybeza;
CREATE DATABASE cybeza CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'cybeza'@'localhost' IDENTIFIED BY 'cybeza';
CREATE USER IF NOT EXISTS 'cybeza'@'127.0.0.1' IDENTIFIED BY 'cybeza';
ALTER USER 'cybeza'@'localhost' IDENTIFIED BY 'cybeza';
ALTER USER 'cybeza'@'127.0.0.1' IDENTIFIED BY 'cybeza';
GRANT ALL ON cybeza.* TO 'cybeza'@'localhost', 'cybeza'@'127.0.0.1';
SQL
mariadb -u root cybeza < "$DIR/schema.sql"
mariadb -u root cybeza < "$DIR/seed.sql"
echo "cybeza database ready"
