#!/usr/bin/env bash
# The test command: installs what is missing from Debian's packages, builds the
# library, its stand-ins and its tests, then runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

packages=(mono-complete xvfb xauth gcc libssl-dev dnsmasq bind9-dnsutils mariadb-server)
missing=()
for package in "${packages[@]}"; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
sudo=""; [ "$(id -u)" -eq 0 ] || sudo=sudo
if [ ${#missing[@]} -gt 0 ]; then
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq --no-install-recommends "${missing[@]}"
fi

out=tests/PublicInterface.Tests/bin/Release/net48
dotnet build -c Release tests/PublicInterface.Tests
for stub in algdll shell32 ukey; do
    gcc -shared -fPIC -O2 -Wl,-z,nodelete -Wno-deprecated-declarations -o "$out/lib$stub.so" "stubs/$stub.c" -lcrypto
done

# the DNS server that nslookup asks, through stubs/cmd.exe
export PATH="$PWD/stubs:$PATH" NSLOOKUP_SERVER=127.0.0.1
pidfile="${TMPDIR:-/tmp}/publicinterface-dnsmasq.pid"
old_dns=$(cat "$pidfile" 2>/dev/null || true)
if [ -n "$old_dns" ] && $sudo kill "$old_dns" 2>/dev/null; then
    while $sudo kill -0 "$old_dns" 2>/dev/null; do sleep 0.1; done
fi
$sudo dnsmasq --no-resolv --no-hosts --listen-address=127.0.0.1 --bind-interfaces --local=/test/ \
    --mx-host=example.test,mail.example.test,10 --pid-file="$pidfile" --user=root

# MariaDB for MySqlDb, with a test database and user; the tests read where it is from these settings
export MYSQLDB_HOST=127.0.0.1 MYSQLDB_PORT=3306 MYSQLDB_DATABASE=publicinterface_test MYSQLDB_USER=publicinterface MYSQLDB_PASSWORD=publicinterface
pgrep -x mariadbd >/dev/null || $sudo service mariadb start
$sudo mariadb -e "CREATE DATABASE IF NOT EXISTS $MYSQLDB_DATABASE;
    CREATE USER IF NOT EXISTS '$MYSQLDB_USER'@'%' IDENTIFIED BY '$MYSQLDB_PASSWORD';
    GRANT ALL ON $MYSQLDB_DATABASE.* TO '$MYSQLDB_USER'@'%';"

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" "$out/PublicInterface.Tests.dll" -noshadow
