#!/usr/bin/env bash
# Builds the solution and runs every test project under Mono; installs what is missing first.
# Ends with the line "N passed, N failed" counted from xunit's XML results.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
need=()
command -v mono >/dev/null || need+=(mono-devel)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
[ -e /usr/lib/libgdiplus.so ] || [ -e /usr/lib/libgdiplus.so.0 ] || ls /usr/lib/*/libgdiplus.so* >/dev/null 2>&1 || need+=(libgdiplus)
ls /usr/lib/*/odbc/psqlodbcw.so >/dev/null 2>&1 || need+=(odbc-postgresql unixodbc)
[ -x /usr/lib/postgresql/15/bin/initdb ] || need+=(postgresql-15)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null || exit 1
fi
bash db/start.sh || exit 1
dotnet build Enterprise.slnx -c Release -nologo -v q || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rm -rf test-results && mkdir -p test-results
status=0
for dll in tests/*/bin/Release/net48/*.Tests.dll; do
  name=$(basename "$dll" .dll)
  # The export tool's save dialog remembers its folder under ~/.mono: that run gets a HOME of its own.
  home=$HOME; [ "$name" = ExportTool.Tests ] && home="$PWD/test-results"
  HOME="$home" xvfb-run -a mono "$runner" "$dll" -noshadow -xml "test-results/$name.xml" || status=1
done
python3 - <<'PY'
import glob, xml.etree.ElementTree as ET
p = f = 0
for path in glob.glob("test-results/*.xml"):
    for a in ET.parse(path).getroot().iter("assembly"):
        p += int(a.get("passed", 0)); f += int(a.get("failed", 0)) + int(a.get("errors", 0))
print(f"{p} passed, {f} failed")
PY
exit $status
