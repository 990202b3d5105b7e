#!/usr/bin/env bash
# Builds every part and runs all tests under mono (windows under Xvfb); ends with "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ElvazoNetworkClient.slnx -nologo -v q -clp:ErrorsOnly
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
results=$(mktemp -d)
status=0
timeout 1800 xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" mono "$runner" tests/ElvazoNetworkClient.Tests/bin/ElvazoNetworkClient.Tests.dll \
    -parallel none -noshadow -xml "$results/results.xml" || status=$?
python3 - "$results/results.xml" "$status" <<'PY'
import os, sys, xml.etree.ElementTree as ET
if not os.path.exists(sys.argv[1]):
    print(f"0 passed, 1 failed, 0 skipped (the runner wrote no results, status {sys.argv[2]})")
    sys.exit(1)
a = ET.parse(sys.argv[1]).getroot().find("assembly")
total, failed, skipped = int(a.get("total")), int(a.get("failed")) + int(a.get("errors", 0)), int(a.get("skipped"))
print(f"{total - failed - skipped} passed, {failed} failed, {skipped} skipped")
PY
exit $status
