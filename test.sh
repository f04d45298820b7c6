#!/usr/bin/env bash
# Compila la biblioteca, el ejemplo y las pruebas, y ejecuta las pruebas bajo Mono dentro de Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build tests/Util.Tests -nologo -v q
dotnet build examples/Ejemplo -nologo -v q

# Escritorio de pruebas propio: los CSV exportados se abren con una aplicacion que los copia a $XDG_DATA_HOME/abierto.csv
escritorio=$(mktemp -d)
trap 'rm -rf "$escritorio"' EXIT
export XDG_CONFIG_HOME="$escritorio/config" XDG_DATA_HOME="$escritorio/data"
mkdir -p "$XDG_CONFIG_HOME" "$XDG_DATA_HOME/applications"
printf '[Desktop Entry]\nType=Application\nName=Abrir CSV\nExec=cp %%f %s/abierto.csv\nMimeType=text/csv;text/plain;\n' "$XDG_DATA_HOME" \
  > "$XDG_DATA_HOME/applications/util-abrir-csv.desktop"
printf '[Default Applications]\ntext/csv=util-abrir-csv.desktop\ntext/plain=util-abrir-csv.desktop\n' > "$XDG_CONFIG_HOME/mimeapps.list"

# Xvfb con un gestor de ventanas (openbox), que activa las ventanas como en un escritorio
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a bash -c 'openbox > /dev/null 2>&1 & sleep 1; exec mono "$@"' pruebas \
  "$RUNNER" tests/Util.Tests/bin/Debug/net48/Util.Tests.dll -noappdomain -parallel none
