#!/usr/bin/env bash
# Starts the local MariaDB (as root, without systemd) unless it already answers, and creates the
# database and user of the MySQL tests (connection string "MySql" in tests/App.config).
set -e
mysqladmin ping >/dev/null 2>&1 || service mariadb start || (mysqld_safe >/dev/null 2>&1 &)
for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
mysql -e "CREATE DATABASE IF NOT EXISTS flashv4_test;
CREATE USER IF NOT EXISTS 'flashv4'@'127.0.0.1' IDENTIFIED BY 'flashv4';
GRANT ALL ON flashv4_test.* TO 'flashv4'@'127.0.0.1';"
