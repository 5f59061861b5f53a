#!/usr/bin/env bash
# bash run.sh test   builds and runs the tests
# bash run.sh start  starts the program
# Each installs what is missing and starts what the program needs on this machine: PostgreSQL,
# the FTP server (vsftpd), the account-opening service replacement and a display (Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
PG=/usr/lib/postgresql/15/bin

missing=""
for p in mono-complete xvfb postgresql vsftpd openssl ca-certificates; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

# PostgreSQL on loopback, run by the postgres user.
if ! $PG/pg_isready -h 127.0.0.1 -q; then
    # A new data folder each time: one kept from a stopped machine holds a stale postmaster.pid.
    data=/var/tmp/nrar-pg
    rm -rf $data $data.log
    su postgres -c "$PG/initdb -D $data -A trust -U postgres" >/dev/null
    su postgres -c "$PG/pg_ctl -D $data -o '-c listen_addresses=127.0.0.1 -k $data' -l $data.log -w start" >/dev/null
fi
sql() { psql -h 127.0.0.1 -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
sql -tc "SELECT 1 FROM pg_roles WHERE rolname='nrar'" | grep -q 1 || sql -c "CREATE ROLE nrar LOGIN PASSWORD 'nrar'"
sql -tc "SELECT 1 FROM pg_database WHERE datname='nrar_test'" | grep -q 1 || sql -c "CREATE DATABASE nrar_test OWNER nrar"

# The broker's FTP server: explicit FTPS on 127.0.0.1:2121 with a certificate this machine trusts.
id nrarftp >/dev/null 2>&1 || useradd -d /srv/nrarftp -s /bin/bash nrarftp
echo nrarftp:nrarftppass | chpasswd
mkdir -p /srv/nrarftp/Incoming/nrarftp /var/run/vsftpd/empty
chown -R nrarftp /srv/nrarftp/Incoming
if [ ! -f /usr/local/share/ca-certificates/nrar-ftp.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
        -keyout /etc/ssl/private/nrar-ftp.key -out /usr/local/share/ca-certificates/nrar-ftp.crt 2>/dev/null
    update-ca-certificates >/dev/null 2>&1
fi
pgrep -x vsftpd >/dev/null || (vsftpd "$ROOT/stubs/vsftpd.conf" >/dev/null 2>&1 &)

# The account-opening service replacement on 127.0.0.1:5020.
dotnet build -nologo -v q stubs/AccountService >/dev/null
pgrep -f AccountService.exe >/dev/null || (mono stubs/AccountService/bin/Debug/net48/AccountService.exe >/var/tmp/nrar-account.log 2>&1 &)

if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    pgrep -x Xvfb >/dev/null || (rm -f /tmp/.X99-lock; Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &)
    sleep 1
fi

case "${1:-}" in
test)
    dotnet test tests/Tests.csproj
    ;;
start)
    sql -c "DROP DATABASE IF EXISTS nrar" -c "CREATE DATABASE nrar OWNER nrar"
    PGPASSWORD=nrar psql -h 127.0.0.1 -U nrar -d nrar -v ON_ERROR_STOP=1 -q -f db/schema.sql -f db/settings.sql
    dotnet build -nologo -v q src >/dev/null
    # The program's paths, relative to its working folder as Mono takes them (see README.md).
    mkdir -p run/D:/winscp/CDP run/D:/fabrikam/fabrikam/IN 'run/C:\\D-Drive\\Down\\CDP\\OUT'
    cd run
    mono "$ROOT/src/bin/Debug/net48/NRAR.RestAPI.Server.exe"
    ;;
*)
    echo "usage: bash run.sh test|start" >&2
    exit 2
    ;;
esac
