#!/usr/bin/env bash
# Compila la biblioteca, el ejemplo y las pruebas, y ejecuta las pruebas bajo Mono dentro de Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build tests/Util.Tests -nologo -v q
dotnet build examples/Ejemplo -nologo -v q

RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a mono "$RUNNER" tests/Util.Tests/bin/Debug/net48/Util.Tests.dll -noappdomain -parallel none
