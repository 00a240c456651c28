#!/bin/sh
# Installs and starts what the worker needs; safe to run again. Run as root.
set -e
cd "$(dirname "$0")"
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql rabbitmq-server libdlib-dev libdlib-data g++ pkg-config
service postgresql start
service rabbitmq-server start
su postgres -c "psql -q -c \"alter user postgres password 'postgres'\""
if ! su postgres -c "psql -Atc \"select 1 from pg_database where datname = 'NetCatalog'\"" | grep -q 1; then
  su postgres -c "createdb NetCatalog"
  su postgres -c "psql -q -v ON_ERROR_STOP=1 -d NetCatalog" < Faces.Detector/schema.sql
fi
