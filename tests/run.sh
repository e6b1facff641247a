#!/usr/bin/env bash
# Builds the program, the engine stand-in and the tests, then runs the tests under xvfb-run.
set -euo pipefail
cd "$(dirname "$0")/.."
bash build.sh
dotnet build tests/CamPort.Client.Tests.csproj -c Release -nologo -v quiet
out=tests/bin/Release/net48
cp bin/Release/net48/libcamport-engine.so "$out/"
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export PATH="$PWD/stubs:$PATH"
xvfb-run -a -s "-screen 0 1600x1000x24" mono "$runner" "$out/CamPort.Client.Tests.dll" -parallel none -noshadow "$@"
