#!/usr/bin/env bash
# Builds MelroNo and its stand-ins in stubs/. "bash run.sh [device options]" starts the device
# stand-in (on a fresh copy of stubs/samples) and the program; "bash run.sh test" runs the tests.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/libsetupapi.so stubs/setupapi.c
gcc -shared -fPIC -o stubs/bin/libptyshim.so stubs/ptyshim.c -ldl
export LD_LIBRARY_PATH="$PWD/stubs/bin" LD_PRELOAD="$PWD/stubs/bin/libptyshim.so"
if [ "$1" = test ]; then
    SETUPAPI_DEVICES="$PWD/tests/devices.txt" exec dotnet test tests
fi
dotnet build src/MelroNo -v q -nologo
folder=$(mktemp -d)
cp stubs/samples/* "$folder"
python3 stubs/device.py --folder "$folder" "$@" &
trap 'kill $!; rm -rf "$folder"' EXIT
sleep 1
SETUPAPI_DEVICES="$PWD/stubs/devices.txt" mono src/MelroNo/bin/Debug/net48/MelroNo.exe
