#!/bin/sh
# Starts a private MariaDB (127.0.0.1:$DB_PORT, data under $DB_DIR), creates the databases pdv1, pdv2,
# pdv3, siem and rede with db/schema.sql, and writes the .ini files beside the programs (bin/):
# DBLocal and DBPdv1 -> pdv1, DBPdv2 -> pdv2, DBPdv3 -> pdv3, DBSiem -> siem, DBRede -> rede; db/seed.sql goes into pdv1.
# Stop it with: kill $(cat $DB_DIR/mysqld.pid)
set -e
PORT=${DB_PORT:-3307}
DIR=${DB_DIR:-/tmp/paf-db-$PORT}
ROOT=$(cd "$(dirname "$0")/.." && pwd)
SOCK=$DIR/mysqld.sock
mkdir -p "$DIR"
if ! mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1; then
  rm -rf "$DIR/data"
  mariadb-install-db --no-defaults --user=root --datadir="$DIR/data" --auth-root-authentication-method=normal >"$DIR/install.log" 2>&1
  mariadbd --no-defaults --user=root --datadir="$DIR/data" --socket="$SOCK" --pid-file="$DIR/mysqld.pid" \
    --port="$PORT" --bind-address=127.0.0.1 --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --log-error="$DIR/error.log" >"$DIR/mysqld.out" 2>&1 &
  for i in $(seq 60); do mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break; sleep 0.5; done
fi
mariadb --socket="$SOCK" -uroot -e "SET GLOBAL sql_mode = 'NO_ENGINE_SUBSTITUTION'"
mkdir -p "$ROOT/bin"
for db in pdv1 pdv2 pdv3 siem rede; do
  mariadb --socket="$SOCK" -uroot -e "DROP DATABASE IF EXISTS $db; CREATE DATABASE $db"
  mariadb --socket="$SOCK" -uroot $db < "$ROOT/db/schema.sql"
done
mariadb --socket="$SOCK" -uroot pdv1 < "$ROOT/db/seed.sql"
ini() { echo "Server=127.0.0.1;Port=$PORT;Database=$2;Uid=root;Pwd=;SslMode=None;CharSet=utf8mb4" > "$ROOT/bin/$1"; }
ini 'DBLocal.ini' pdv1; ini 'DBPdv1.ini' pdv1; ini 'DBPdv2.ini' pdv2; ini 'DBPdv3.ini' pdv3; ini 'DBSiem.ini' siem; ini 'DBRede.ini' rede
echo "MariaDB on 127.0.0.1:$PORT ($DIR)"
