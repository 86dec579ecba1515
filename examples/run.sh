#!/usr/bin/env bash
# Runs the example against the reader stand-in: socat puts the stand-in, with a DESFire card in its
# field, behind a pseudo-terminal, and the WMI stand-in's ports file lists that terminal as a reader.
# Usage: bash examples/run.sh "text to write"
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/Reader -nologo -v q
dotnet build examples/Example -nologo -v q
dir=$(mktemp -d)
socat pty,raw,echo=0,link="$dir/reader" EXEC:"dotnet stubs/Reader/bin/Debug/net10.0/Reader.dll 80 04A1B2C3D4E5F6" &
socat=$!
trap 'kill $socat; rm -rf "$dir"' EXIT
printf '%s\tReader stand-in\tUSB\\VID_09D8&PID_0420\\0\n' "$dir/reader" > "$dir/ports.txt"
while [ ! -e "$dir/reader" ]; do sleep 0.1; done
WMI_SERIAL_PORTS_FILE="$dir/ports.txt" dotnet examples/Example/bin/Debug/net10.0/Example.dll "$@"
