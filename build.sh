#!/usr/bin/env bash
# Builds every project and runs the tests under mono, with ApplicationData, HOME and the
# registry pointed at a temporary folder.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Dravovex.slnx -nologo -v q
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net452" -name xunit.console.exe | head -n 1)
HOME="$tmp" XDG_CONFIG_HOME="$tmp/config" MONO_REGISTRY_PATH="$tmp/registry" \
  mono "$runner" tests/bin/Debug/Dravovex.Tests.dll -noshadow -nologo -xml "$tmp/results.xml"
python3 - "$tmp/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print("tests: %s passed, %s failed, %s skipped" % (a.get("passed"), a.get("failed"), a.get("skipped")))
PY
