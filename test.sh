#!/usr/bin/env bash
# Builds every project and runs every test under Mono; the last line counts what passed and failed.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Node.DEAdapter.sln -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/Node.DEAdapter.Tests/bin/Debug/net48/Node.DEAdapter.Tests.dll "$@" \
	| tee /dev/stderr \
	| awk '/Total: [0-9]+, Errors:/ { gsub(",", ""); t = $3; e = $5; f = $7; s = $9 } END { if (t != "") print (t - e - f - s) " passed, " (e + f) " failed" }'
