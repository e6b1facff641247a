#!/usr/bin/env bash
# Starts CamPort Studio on the current DISPLAY, with the stand-ins in stubs/ first on PATH.
# Usage: bash start.sh [--self-test]
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
export PATH="$PWD/stubs:$PATH"
exec mono bin/Release/net48/CamPort.Client.exe "$@"
