#!/bin/sh
# Rebuilds Main.sqlite and EPass2.sqlite from Main.sql and EPass2.sql (needs the sqlite3 CLI).
set -e
cd "$(dirname "$0")"
for db in Main EPass2; do
  rm -f "$db.sqlite"
  sqlite3 -bail "$db.sqlite" < "$db.sql"
done
