#!/usr/bin/env bash
# Builds the library and its tests, runs the tests under Mono, and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build tests/GameTelemetering.Tests/GameTelemetering.Tests.csproj -c Release -nologo -v q || exit 1
dotnet build src/Start/Start.csproj -c Release -nologo -v q || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
results=tests/GameTelemetering.Tests/bin/results.xml
rm -f "$results"
mono "$runner" tests/GameTelemetering.Tests/bin/Release/net48/GameTelemetering.Tests.dll -noshadow -xml "$results"
[ -f "$results" ] || { echo "0 passed, 1 failed"; exit 1; }
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
tests = ET.parse(sys.argv[1]).getroot().iter("test")
results = [t.get("result") for t in tests]
passed, failed = results.count("Pass"), len(results) - results.count("Pass") - results.count("Skip")
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed or not passed else 0)
PY
