#!/usr/bin/env bash
# Installs what is missing (Debian packages), builds the whole solution and runs all tests.
# Usage: bash build-and-test.sh        (as root, or with sudo at hand, when packages are missing)
# Ends with the line "N passed, N failed"; exits non-zero when the build or any test fails.
set -uo pipefail
cd "$(dirname "$0")"

# --- 1. Debian packages: Mono runs the net48 programs, Xvfb shows their windows, socat makes ptys
PACKAGES="mono-complete xvfb xauth socat python3"
missing=""
for p in $PACKAGES; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    echo "Installing:$missing"
    SUDO=""; [ "$(id -u)" -ne 0 ] && SUDO="sudo"
    $SUDO apt-get update -q && DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q $missing </dev/null || { echo "apt-get failed"; exit 1; }
fi
command -v dotnet >/dev/null || { echo "The .NET SDK (dotnet) is needed to build: it is not installed"; exit 1; }

# --- 2. Build everything (net48 through Microsoft.NETFramework.ReferenceAssemblies)
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
if ! dotnet build FuelConfigurator.slnx -nologo -clp:ErrorsOnly; then
    echo "BUILD FAILED"
    echo "0 passed, 0 failed"
    exit 1
fi

# --- 3. Tests: xunit console runner (net472) under Mono, in a virtual X display
PKGS="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')"
XUNIT="${PKGS%/}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# Each test runs in a mono process of its own, with its own HOME (Mono keeps the file dialogs' last folder
# there) and TMPDIR (the tests' working folders): Mono's WinForms does not take several UI threads one after
# another in a process well, and a test that hangs or crashes can't take the others along.
mkdir -p TestResults && rm -f TestResults/*.xml
runner_rc=0
unfinished=0
TESTS=$(python3 - <<'PY'
import glob, re
for path in sorted(glob.glob("tests/FuelConfigurator.Tests/*.cs")):
    cls, pending = None, False
    for line in open(path, encoding="utf-8"):
        m = re.search(r"public class (\w+Tests)\b", line)
        if m: cls = m.group(1)
        if re.search(r"\[(Fact|Theory)\b", line): pending = True
        m = re.search(r"public (?:async Task|void) (\w+)\s*\(", line)
        if pending and m and cls:
            print(f"{cls}.{m.group(1)}"); pending = False
PY
)
for test in $TESTS; do
    scratch=$(mktemp -d)
    mkdir -p "$scratch/home" "$scratch/tmp"
    HOME="$scratch/home" TMPDIR="$scratch/tmp" MONO_DEBUG=no-gdb-backtrace timeout 300 xvfb-run -a -s "-screen 0 1280x800x24" \
        mono "$XUNIT" tests/FuelConfigurator.Tests/bin/Debug/net48/FuelConfigurator.Tests.dll -noshadow \
        -method "FuelConfigurator.Tests.$test" -xml "TestResults/$test.xml" </dev/null 2>&1 \
        | grep -v "GLib-WARNING\|^$\|^ALSA lib\|xUnit.net Console\|Discover\|Starting:\|Finished:"
    rc=${PIPESTATUS[0]}
    [ $rc -ne 0 ] && runner_rc=$rc && echo "$test: runner exit code $rc"
    [ -f "TestResults/$test.xml" ] || { echo "$test: no results (hung or crashed)"; unfinished=$((unfinished + 1)); }
    rm -rf "$scratch"
done

python3 - "$runner_rc" "$unfinished" TestResults/*.xml <<'PY'
import sys, xml.etree.ElementTree as ET
rc, missing, paths = int(sys.argv[1]), int(sys.argv[2]), sys.argv[3:]
passed = failed = skipped = 0
for path in paths:
    try:
        assemblies = ET.parse(path).getroot().findall("assembly")
    except Exception as e:
        print(f"no test results in {path} ({e})")
        failed += 1
        continue
    passed += sum(int(a.get("passed", 0)) for a in assemblies)
    failed += sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in assemblies)
    skipped += sum(int(a.get("skipped", 0)) for a in assemblies)
failed += missing  # a test ended without its results (hang or crash)
print(f"{passed} passed, {failed} failed" + (f", {skipped} skipped" if skipped else ""))
sys.exit(1 if failed or passed == 0 or rc != 0 else 0)
PY
