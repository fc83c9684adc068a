#!/usr/bin/env bash
# Starts TelreRo Signer under Mono with the stand-ins of stubs/: the cloud stand-in server runs in
# the background on loopback port $CLOUD_PORT (default 8765), serving the update folder
# $UPDATE_FOLDER (default stubs/CloudSign/update), and the service addresses point at it.
set -eu
cd "$(dirname "$0")"
port="${CLOUD_PORT:-8765}"
[ -f src/bin/Release/net48/TelreRoSigner.exe ] || dotnet build TelreRoSigner.sln -c Release
mono stubs/CloudSign/bin/Release/net48/CloudSign.exe "$port" "${UPDATE_FOLDER:-stubs/CloudSign/update}" &
server=$!
trap 'kill $server' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.5; done
export FENRENIA_DEPOSITSIGN_URL="http://127.0.0.1:$port/depositsign/"
export FENRENIA_DEPOSITSIGN_SIGN_SERVER_URL="http://127.0.0.1:$port/depositsign/sign-server/"
export FENRENIA_VCHASNO_URL="http://127.0.0.1:$port/vchasno/"
export FENRENIA_UPDATE_URL="http://127.0.0.1:$port/update/"
export MONO_IOMAP=all
mono src/bin/Release/net48/TelreRoSigner.exe
