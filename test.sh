#!/usr/bin/env bash
# Builds every project and runs every test under Mono.
set -e
cd "$(dirname "$0")"
dotnet build Node.DEAdapter.sln -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/Node.DEAdapter.Tests/bin/Debug/net48/Node.DEAdapter.Tests.dll "$@"
