#!/usr/bin/env bash
# Runs the tests against a throwaway PostgreSQL on a free port of 127.0.0.1 with password
# authentication. Its data folder is named "data" beside a "bin" link to PostgreSQL's programs, so
# that PgService.GetPostgesqlPath finds pg_dump and psql there, as it does on Windows.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
pgbin=$(dirname "$(ls -d /usr/lib/postgresql/*/bin/initdb | sort -V | tail -n 1)")

as_postgres() {
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

work=$(mktemp -d /tmp/evnovik-pg.XXXXXX)
ln -s "$pgbin" "$work/bin"
password=$(head -c 16 /dev/urandom | od -An -tx1 | tr -d ' \n')
echo "$password" > "$work/pwfile"
[ "$(id -u)" = 0 ] && chown -R postgres "$work"

port=15432
while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((port + 1)); done

trap 'as_postgres "$pgbin/pg_ctl" -D "$work/data" -m immediate stop >/dev/null 2>&1 || true; rm -rf "$work"' EXIT
as_postgres "$pgbin/initdb" -D "$work/data" -U postgres --pwfile="$work/pwfile" --auth=scram-sha-256 -E UTF8 >/dev/null
as_postgres "$pgbin/pg_ctl" -D "$work/data" -l "$work/log" -w -o "-h 127.0.0.1 -p $port -k $work" start >/dev/null

# The form that the server's appsettings.json holds and PgService.SplitConnectionString reads.
export EVNOVIK_TEST_CONNECTION="Server=127.0.0.1;port=$port;Database=evnovik_test;User Id=postgres;Pwd=$password"
dotnet test tests/Evnovik.Tool.Tests/Evnovik.Tool.Tests.csproj
