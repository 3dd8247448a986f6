#!/bin/bash
# Starts GarlaRen against the device stand-in (stubs/melveza.py), not against real boards:
# builds what is missing, starts the stand-in, then the program with the LD_PRELOAD library
# stubs/ptyfix.so, on the current display (under xvfb-run -a where there is none).
set -e
cd "$(dirname "$0")/.."
[ -f stubs/ptyfix.so ] || gcc -shared -fPIC -o stubs/ptyfix.so stubs/ptyfix.c -ldl
[ -f src/bin/Debug/net48/GarlaRen.exe ] || dotnet build src/GarlaRen.csproj
python3 stubs/melveza.py &
trap 'kill $! 2>/dev/null' EXIT
sleep 1
if [ -n "$DISPLAY" ]; then spust=(); else spust=(xvfb-run -a); fi
LD_PRELOAD="$PWD/stubs/ptyfix.so" "${spust[@]}" mono src/bin/Debug/net48/GarlaRen.exe
