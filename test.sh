#!/usr/bin/env bash
# Builds everything (solution and native stand-ins) and runs the tests, on a clean checkout.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! ldconfig -p | grep -q libgdiplus; then
  apt-get update && apt-get install -y mono-devel xvfb libgdiplus
fi
export MONO_IOMAP=all
dotnet build ZenroLin.slnx -nologo -v q
bash stubs/build.sh bin
[ -f stubs/device-folders.sh ] && bash stubs/device-folders.sh
set +e
xvfb-run -a dotnet test tests/ZenroLin.Mobile.Tests.csproj --no-build -nologo 2>&1 | tee /tmp/zenrolin-test.log
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E "(Passed|Failed)!" /tmp/zenrolin-test.log | tail -1)
passed=$(echo "$summary" | sed -n 's/.*Passed: *\([0-9]*\).*/\1/p')
failed=$(echo "$summary" | sed -n 's/.*Failed: *\([0-9]*\),.*/\1/p')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$rc" -eq 0 ] && [ -n "$summary" ] && [ "${failed:-0}" -eq 0 ]
