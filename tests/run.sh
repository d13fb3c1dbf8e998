#!/usr/bin/env bash
# Builds Rows, its stand-ins and the tests, then runs the tests under Mono; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Rows.Tests.csproj -nologo -v q || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48"
export MONO_IOMAP=all
mono "$runner/xunit.console.exe" tests/bin/Debug/Rows.Tests.dll -parallel none -noshadow -xml tests/bin/results.xml
status=$?
python3 - tests/bin/results.xml <<'PY' || status=1
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
total, failed = int(a.get("total")), int(a.get("failed")) + int(a.get("errors", "0"))
print(f"{total - failed - int(a.get('skipped'))} passed, {failed} failed")
sys.exit(1 if failed or not total else 0)
PY
exit $status
