#!/bin/bash
# Builds GarlaRen with its tests and runs them under Mono and Xvfb; the tests start the device
# stand-in (stubs/melveza.py) themselves, and Mono's SerialPort gets stubs/ptyfix.so preloaded.
cd "$(dirname "$0")/.." || exit 1
gcc -shared -fPIC -o stubs/ptyfix.so stubs/ptyfix.c -ldl || exit 1
dotnet build tests/GarlaRen.Tests/GarlaRen.Tests.csproj || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
LD_PRELOAD="$PWD/stubs/ptyfix.so" xvfb-run -a mono "$runner" tests/GarlaRen.Tests/bin/Debug/net48/GarlaRen.Tests.dll \
    -parallel none | tee tests/vysledek.log
status=${PIPESTATUS[0]}
# the plain closing line: N passed, N failed
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' tests/vysledek.log | tail -1 |
    awk -F'[:,] *' '{ print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed" }'
rm -f tests/vysledek.log
exit $status
