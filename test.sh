#!/bin/bash
# Builds everything, loads db/ into MariaDB, starts the sign-in stand-in, the site (start.sh) and a
# second site without a registry file, then runs all tests. Exits non-zero when a test fails.
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
cd "$ROOT"
export TALDAVEL_HOME=$ROOT/home MONO_IOMAP=all
dotnet build tests/Tests.csproj
dotnet build src/CYBEZA.csproj -o site/bin
db/setup.sh
NOREG_HOME=/tmp/cybeza-noreg-home
rm -rf $NOREG_HOME && mkdir -p $NOREG_HOME/config && cp home/config/logging.properties $NOREG_HOME/config/
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
stubs/taldavel-server/start.sh > /tmp/taldavel-server.log 2>&1 &
NO_BUILD=1 PORT=8080 ./start.sh > /tmp/cybeza-site.log 2>&1 &
NO_BUILD=1 PORT=8090 TALDAVEL_HOME=$NOREG_HOME ./start.sh > /tmp/cybeza-noreg.log 2>&1 &
until curl -sk -o /dev/null https://localhost:16311/; do sleep 1; done
for port in 8080 8090; do
    for i in $(seq 120); do
        [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:$port/login.aspx)" = 200 ] && break
        sleep 1
    done
done
SITE_URL=http://127.0.0.1:8080/ NOREG_SITE_URL=http://127.0.0.1:8090/ NOREG_HOME=$NOREG_HOME \
    mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/Tests.dll -appdomains required
