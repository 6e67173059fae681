#!/bin/sh
# Builds the program, its stand-ins and the tests, then runs the tests under Mono on the stand-in LAN
# (stubs/lan.sh), so that the IDC socket listens on an address of that namespace alone.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/veltelix.Tests
exec sh stubs/lan.sh 'dotnet test --no-build tests/veltelix.Tests'
