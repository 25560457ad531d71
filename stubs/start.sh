#!/bin/sh
# Starts PRIVIREX with its device stand-in: RtuDevice (an RTU and a Zigbee instrument) on
# 127.0.0.1:9750 with the example registers, the same device as a serial line at
# /tmp/privirex-rtu (socat), and the program with the pty shim preloaded. Builds what is missing;
# the stand-ins stop when the program closes.
set -e
cd "$(dirname "$0")/.."
if [ ! -f src/bin/Debug/net48/PRIVIREX.exe ] || [ ! -f stubs/RtuDevice/bin/Debug/net48/RtuDevice.exe ]; then
    dotnet build PRIVIREX.sln
fi
if [ ! -f stubs/bin/ptyshim.so ]; then
    mkdir -p stubs/bin
    gcc -shared -fPIC -o stubs/bin/ptyshim.so stubs/ptyshim.c -ldl
fi
mono stubs/RtuDevice/bin/Debug/net48/RtuDevice.exe 9750 stubs/RtuDevice/registers.txt &
DEVICE=$!
socat pty,link=/tmp/privirex-rtu,raw,echo=0 tcp:127.0.0.1:9750,retry=40,interval=0.25 &
SOCAT=$!
trap 'kill $SOCAT $DEVICE 2>/dev/null' EXIT
LD_PRELOAD="$PWD/stubs/bin/ptyshim.so" mono src/bin/Debug/net48/PRIVIREX.exe
