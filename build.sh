#!/usr/bin/env bash
# Builds everything (the native stand-ins included) and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
for native in stubs/*/build.sh; do bash "$native"; done
dotnet build RalleNo.slnx -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe"
results="$(mktemp -d)/results.xml"
status=0
xvfb-run -a mono "$runner" tests/RalleNo.Tests/bin/Debug/net48/RalleNo.Tests.dll -noshadow -xml "$results" || status=$?
passed=$(grep -o 'result="Pass"' "$results" | wc -l || true)
failed=$(grep -o 'result="Fail"' "$results" | wc -l || true)
rm -rf "$(dirname "$results")"
echo "tests: $passed passed, $failed failed"
exit $status
