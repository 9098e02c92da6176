#!/usr/bin/env bash
# Stand-in for the update site http://atualizacao.example/servergarcom/ that FrmPrincipal_Load
# reads: fills www/servergarcom/ with what the real site serves and serves it on 127.0.0.1:80 with
# Python's http.server; /etc/hosts points atualizacao.example at 127.0.0.1, so the code stays as it
# is. updateservertelmetro.txt (no trailing newline) names the version in the project file, so a
# plain start does not update; writing "ServerTelmeTro1.0.1.exe" into it offers the newer build
# that this script makes of the same program. Run from executar.sh after the build.
set -euo pipefail
cd "$(dirname "$0")/../.."
www=stubs/atualizacao/www/servergarcom
mkdir -p "$www"
versao=$(sed -n 's:.*<Version>\(.*\)</Version>.*:\1:p' ServerTelmeTro/ServerTelmeTro.csproj)
dotnet build ServerTelmeTro/ServerTelmeTro.csproj -c Release -p:Version=1.0.1 -nologo -v q
cp ServerTelmeTro/bin/Release/net48/ServerTelmeTro.exe "$www/ServerTelmeTro1.0.1.exe"
cp RestartServerFood/bin/Debug/net48/RestartServerFood.exe stubs/CylaliaAtualiza/bin/Debug/net48/CylaliaAtualiza.exe "$www/"
if [ ! -f "$www/BANCO.GDB" ]; then
  novo=/tmp/site-BANCO-$$.GDB
  printf "CREATE DATABASE 'localhost:%s';\nINPUT '%s';\n" "$novo" "$PWD/ServerTelmeTro/Banco/BANCO.sql" \
    | isql-fb -q -bail -user SYSDBA -password masterkey
  cp "$novo" "$www/BANCO.GDB"
  rm -f "$novo"
fi
printf 'ServerTelmeTro%s.exe' "$versao" > "$www/updateservertelmetro.txt"
grep -q 'atualizacao\.example' /etc/hosts || echo '127.0.0.1 atualizacao.example' >> /etc/hosts
# Sempre desta pasta: um site de outra cópia do projeto que ainda rode é trocado por este.
pkill -f 'http.server 80 --bind 127.0.0.1' || true
setsid nohup python3 -m http.server 80 --bind 127.0.0.1 --directory "$PWD/stubs/atualizacao/www" >/tmp/site-atualizacao.log 2>&1 &
for _ in $(seq 50); do curl -sf -o /dev/null http://atualizacao.example/servergarcom/updateservertelmetro.txt && break; sleep 0.2; done
