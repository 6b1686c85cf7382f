#!/usr/bin/env bash
# Builds the solution in Release and runs the xunit tests under Mono and Xvfb.
# Ends with one line "N passed, N failed"; exits non-zero when a test failed or none ran.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null 2>&1 || ! command -v xvfb-run >/dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y mono-complete libgdiplus xvfb
fi

export MONO_IOMAP=all
dotnet build Scientific.sln -c Release -nologo

runner="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -n 1)"
out="$(mktemp -d)"
set +e
xvfb-run -a mono "$runner" tests/bin/Release/net48/Tests.dll -noshadow -xml "$out/results.xml" "$@" 2>&1 | tee "$out/log.txt"
status=${PIPESTATUS[0]}
set -e

totals="$(grep -E '^=== TEST EXECUTION SUMMARY ===' -A 50 "$out/log.txt" | grep -E 'Total: [0-9]+' | tail -n 1 || true)"
total=$(echo "$totals" | sed -nE 's/.*Total: ([0-9]+).*/\1/p')
failed=$(echo "$totals" | sed -nE 's/.*Failed: ([0-9]+).*/\1/p')
skipped=$(echo "$totals" | sed -nE 's/.*Skipped: ([0-9]+).*/\1/p')
total=${total:-0}; failed=${failed:-0}; skipped=${skipped:-0}
passed=$((total - failed - skipped))
echo "$passed passed, $failed failed"
if [ "$status" -ne 0 ] || [ "$failed" -ne 0 ] || [ "$total" -eq 0 ]; then
    exit 1
fi
