#!/usr/bin/env bash
# Builds the library, the example and the tests, then runs the tests under Mono on a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/CalvoTia.TE.csproj
dotnet build examples/Demo/Demo.csproj
xvfb-run -a dotnet test tests
