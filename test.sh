#!/usr/bin/env bash
# Compila la biblioteca, el ejemplo y las pruebas, y ejecuta las pruebas bajo Mono dentro de Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build tests/Util.Tests -nologo -v q
dotnet build examples/Ejemplo -nologo -v q
dotnet build stubs/SqlServer -nologo -v q

# Puertos de los servidores de prueba
set -a; . stubs/servicios.env; set +a

trabajo=$(mktemp -d)
chmod 755 "$trabajo"
pids=()
trap 'kill "${pids[@]}" 2> /dev/null; wait; rm -rf "$trabajo"' EXIT

esperar_puerto() {
  for _ in $(seq 100); do (exec 3<> "/dev/tcp/127.0.0.1/$1") 2> /dev/null && return 0; sleep 0.1; done
  echo "el puerto $1 no responde" >&2; return 1
}

# Correo: dovecot (IMAP) y aiosmtpd (SMTP) sobre el mismo Maildir, con el usuario del sistema mail
export UTIL_MAILDIR="$trabajo/mail/Maildir"
mkdir -p "$UTIL_MAILDIR"/{cur,new,tmp}
cp stubs/mail/passwd "$trabajo/mail/passwd"
sed -e "s|@DIR@|$trabajo/mail|g" -e "s|@PUERTO@|$UTIL_IMAP_PUERTO|g" stubs/mail/dovecot.conf > "$trabajo/mail/dovecot.conf"
chown -R mail:mail "$trabajo/mail"
dovecot -F -c "$trabajo/mail/dovecot.conf" & pids+=($!)
setpriv --reuid=mail --regid=mail --clear-groups \
  /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$UTIL_SMTP_PUERTO" -c aiosmtpd.handlers.Mailbox "$UTIL_MAILDIR" & pids+=($!)
esperar_puerto "$UTIL_IMAP_PUERTO"
esperar_puerto "$UTIL_SMTP_PUERTO"

# SQL Server: el sustituto de stubs/SqlServer
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$UTIL_SQL_PUERTO" > "$trabajo/sqlserver.log" 2>&1 & pids+=($!)
esperar_puerto "$UTIL_SQL_PUERTO"

# Escritorio de pruebas propio: los CSV exportados se abren con una aplicacion que los copia a $XDG_DATA_HOME/abierto.csv
escritorio="$trabajo/escritorio"
export XDG_CONFIG_HOME="$escritorio/config" XDG_DATA_HOME="$escritorio/data"
mkdir -p "$XDG_CONFIG_HOME" "$XDG_DATA_HOME/applications"
printf '[Desktop Entry]\nType=Application\nName=Abrir CSV\nExec=cp %%f %s/abierto.csv\nMimeType=text/csv;text/plain;\n' "$XDG_DATA_HOME" \
  > "$XDG_DATA_HOME/applications/util-abrir-csv.desktop"
printf '[Default Applications]\ntext/csv=util-abrir-csv.desktop\ntext/plain=util-abrir-csv.desktop\n' > "$XDG_CONFIG_HOME/mimeapps.list"

# Xvfb con un gestor de ventanas (openbox), que activa las ventanas como en un escritorio
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all timeout 1200 xvfb-run -a bash -c 'openbox > /dev/null 2>&1 & sleep 1; exec mono "$@"' pruebas \
  "$RUNNER" tests/Util.Tests/bin/Debug/net48/Util.Tests.dll -noappdomain -parallel none
