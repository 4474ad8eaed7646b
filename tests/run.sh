#!/bin/bash
# Installs what the build and the tests need on a new Debian machine, builds the program, its tests
# and stubs/, and runs all the tests under Mono inside Xvfb. Arguments go to the xunit runner
# (e.g. -class WelveRen.Tests.LoggingTests).
set -e
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb
fi
for project in stubs/*/*.csproj tests/WelveRen.Tests/WelveRen.Tests.csproj; do
    dotnet build "$project" -nologo -v q
done
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# A home of its own: the settings folder (~/.local/share) and the Mono registry start empty, with
# the Run key that every Windows PC has.
testHome=$(mktemp -d)
trap 'rm -rf "$testHome"' EXIT
# The SMS providers' web APIs cannot be reached from here: requests go to a closed loopback port.
export https_proxy=http://127.0.0.1:9 http_proxy=http://127.0.0.1:9
mkdir -p "$testHome/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
HOME="$testHome" MONO_IOMAP=all xvfb-run -a mono "$runner" tests/WelveRen.Tests/bin/Debug/net48/WelveRen.Tests.dll -noshadow "$@" | tee "$testHome/output"
status=${PIPESTATUS[0]}
# The runner's summary as the plain closing line: N passed, N failed.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$testHome/output" \
    | awk '{ print $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
exit $status
