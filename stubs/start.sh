#!/bin/sh
# Starts veltelix with the stand-ins it needs: builds the program into bin/ and the service stand-in
# into bin/ServiceStub/, points the settings service at the stand-in on 127.0.0.1:8765, and runs both
# on the stand-in LAN (stubs/lan.sh). The program runs until a line is typed.
set -e
cd "$(dirname "$0")/.."
dotnet build src -o bin
dotnet build stubs/ServiceStub -o bin/ServiceStub
sed -i 's#http://service.example/#http://127.0.0.1:8765/#' bin/veltelix.exe.config
exec sh stubs/lan.sh 'mono bin/ServiceStub/ServiceStub.exe 8765 & sleep 1; cd bin; mono veltelix.exe; kill $!'
