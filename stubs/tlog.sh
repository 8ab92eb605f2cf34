#!/bin/sh
# Stand-in for the Oracle server: starts the local PostgreSQL and creates, each only where missing, the
# role APPUSER and the database TLOG it owns, as operation's default connection string names them.
# Run as root.
set -e
service postgresql start
cd /
su postgres -c "psql -v ON_ERROR_STOP=1" <<'SQL'
SELECT 'CREATE ROLE "APPUSER" LOGIN PASSWORD ''<password>''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'APPUSER')\gexec
SELECT 'CREATE DATABASE "TLOG" OWNER "APPUSER"' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'TLOG')\gexec
SQL
