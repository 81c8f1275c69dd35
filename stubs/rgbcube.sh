#!/usr/bin/env bash
# Starts the stand-in for the cube's controller: a pseudo-terminal pair made with socat, the
# program's end at PORT and the cube's end at PORT.cube, served by stubs/RgbCube until Ctrl+C.
set -euo pipefail
port=${1:?usage: bash stubs/rgbcube.sh PORT}
socat pty,raw,echo=0,link="$port" pty,raw,echo=0,link="$port.cube" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null' EXIT
while [ ! -e "$port" ] || [ ! -e "$port.cube" ]; do sleep 0.1; done
dotnet run --project "$(dirname "$0")/RgbCube" -- "$port.cube"
