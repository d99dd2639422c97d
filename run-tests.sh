#!/usr/bin/env bash
# The test command: installs what is missing from Debian's packages, builds the
# library, its stand-ins and its tests, then runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

packages=(mono-complete xvfb xauth gcc libssl-dev)
missing=()
for package in "${packages[@]}"; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    sudo=""; [ "$(id -u)" -eq 0 ] || sudo=sudo
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq --no-install-recommends "${missing[@]}"
fi

out=tests/PublicInterface.Tests/bin/Release/net48
dotnet build -c Release tests/PublicInterface.Tests
gcc -shared -fPIC -O2 -Wno-deprecated-declarations -o "$out/libalgdll.so" stubs/algdll.c -lcrypto

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" "$out/PublicInterface.Tests.dll" -noshadow
