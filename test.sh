#!/usr/bin/env bash
# Builds the solution and runs the tests with the xunit console runner under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ImageBox.slnx -v quiet -nologo
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
xml=$(mktemp)
status=0
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none -noappdomain -xml "$xml" "$@" || status=$?
python3 - "$xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {a.get('skipped')} skipped")
PY
exit $status
