#!/usr/bin/env bash
# Builds CamPort.Client.exe and, beside it, the engine stand-in libcamport-engine.so.
# Mono and Xvfb come from Debian's packages and are installed when missing.
set -euo pipefail
cd "$(dirname "$0")"
missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v xvfb-run >/dev/null || missing+=(xvfb)
if [ ${#missing[@]} -gt 0 ]; then
  sudo=; [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update -q
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q "${missing[@]}"
fi
dotnet build CamPort.Client.csproj -c Release -nologo -v quiet
gcc -shared -fPIC -O2 -o bin/Release/net48/libcamport-engine.so stubs/engine/camport-engine.c
