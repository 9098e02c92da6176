#!/usr/bin/env bash
# Installs what ServerTelmeTro needs on Debian, builds everything, starts the services (Firebird,
# CUPS with the PDF printer "Cozinha", Xvfb and icewm when there is no display, the update-site
# stand-in), then:
#        testes   -> runs the tests
#        servidor -> starts ServerTelmeTro.exe under Mono from its folder
#        restart  -> starts RestartServerFood.exe there, as ServerTelmeTro does after an update
set -euo pipefail
cd "$(dirname "$0")"
raiz=$PWD
pacotes=(mono-complete firebird3.0-server firebird3.0-utils cups printer-driver-cups-pdf poppler-utils xvfb x11-utils icewm xdotool curl)
if ! dpkg -s "${pacotes[@]}" >/dev/null 2>&1; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y "${pacotes[@]}"
fi

# Firebird: GetCon entra como SYSDBA/masterkey em localhost.
pgrep -x firebird >/dev/null || /etc/init.d/firebird3.0 start
for _ in $(seq 50); do (echo > /dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 0.2; done
if ! echo "CREATE DATABASE 'localhost:/tmp/senha-$$.fdb'; DROP DATABASE;" | isql-fb -q -user SYSDBA -password masterkey 2>/dev/null; then
  . /etc/firebird/3.0/SYSDBA.password
  printf "CREATE DATABASE 'localhost:/tmp/senha-$$.fdb';\nALTER USER SYSDBA PASSWORD 'masterkey';\nDROP DATABASE;\n" \
    | isql-fb -q -bail -user SYSDBA -password "$ISC_PASSWORD"
fi
# O banco da loja, o caminho a informar em Configurações.
banco=/var/lib/firebird/3.0/data/BANCO.GDB
if [ ! -f "$banco" ]; then
  printf "CREATE DATABASE 'localhost:%s';\nINPUT '%s';\n" "$banco" "$raiz/ServerTelmeTro/Banco/BANCO.sql" \
    | isql-fb -q -bail -user SYSDBA -password masterkey
fi

# Impressora dos pedidos: fila CUPS que grava PDF em ~/PDF.
pgrep -x cupsd >/dev/null || /etc/init.d/cups start
for _ in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
lpstat -p Cozinha >/dev/null 2>&1 || lpadmin -p Cozinha -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd

if [ -z "${DISPLAY:-}" ]; then
  pgrep -x Xvfb >/dev/null || { setsid nohup Xvfb :99 -screen 0 1024x768x24 >/tmp/xvfb.log 2>&1 & sleep 1; }
  export DISPLAY=:99
  # icewm: gerenciador de janelas com bandeja, no lugar da barra de tarefas do Windows.
  pgrep -x icewm >/dev/null || { setsid nohup icewm >/tmp/icewm.log 2>&1 & sleep 1; }
fi

dotnet build ServerTelmeTro.slnx -nologo -v q
bash stubs/atualizacao/site.sh

# MONO_IOMAP: os caminhos com "\" do código. MONO_PATH e LD_LIBRARY_PATH: um exe que o programa
# inicia por um desses caminhos acha as DLLs e a libwininet.so da pasta dele.
export MONO_IOMAP=all
saida=$raiz/ServerTelmeTro/bin/Debug/net48
case "${1:-testes}" in
  testes)   exec dotnet test ServerTelmeTro.slnx --no-build ;;
  servidor) cd "$saida" && MONO_PATH=$saida LD_LIBRARY_PATH=$saida exec mono ServerTelmeTro.exe ;;
  restart)  cp -n RestartServerFood/bin/Debug/net48/RestartServerFood.exe "$saida/"
            cd "$saida" && MONO_PATH=$saida LD_LIBRARY_PATH=$saida exec mono RestartServerFood.exe ;;
esac
