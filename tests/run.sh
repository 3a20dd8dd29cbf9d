#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests with the stand-ins of stubs/ in place.
set -eu
cd "$(dirname "$0")/.."
xbuild /nologo /verbosity:quiet tests/Uninstaller.Tests.csproj
export PATH="$PWD/stubs:$PATH" MSIEXEC_LOG="${MSIEXEC_LOG:-/tmp/msiexec.log}" MONO_IOMAP=all LANG=en_US.UTF-8
xvfb-run -a nunit-console -noshadow -noresult -nologo tests/bin/Debug/Uninstaller.Tests.dll
