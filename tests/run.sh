#!/bin/bash
# Builds the solution and runs the tests under Mono; the last line is "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")/.."
dotnet build Crawler.sln -v q -nologo || exit 1
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
timeout 900 mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
	tests/bin/Debug/net48/Crawler.Tests.dll -noshadow | tee /tmp/crawler-tests.out
status=$?
awk '/Total: /{gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Errors:") e = $(i+1) } }
	END { if (t == "") { print "0 passed, 1 failed"; exit 1 } print t - f - e " passed, " f + e " failed" }' /tmp/crawler-tests.out || exit 1
exit $status
