#!/bin/sh
# Builds everything (stubs/ included) and runs the tests under Mono; needs a display (xvfb-run).
set -e
cd "$(dirname "$0")"
dotnet build Go.slnx -c Debug
RUNNER="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd Tests/bin/Debug/net48
MONO_IOMAP=all timeout 1200 mono "$RUNNER" Tests.dll -noshadow "$@"
