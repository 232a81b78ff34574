#!/usr/bin/env bash
# Builds everything (host stand-in, add-in, native stand-ins, tests) and runs the tests under Mono
# inside a virtual X display.
set -eu
cd "$(dirname "$0")"
dotnet build ValleTia.sln -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" bin/ValleTia.Tests.dll -noshadow "$@"
