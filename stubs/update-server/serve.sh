#!/bin/sh
# Stand-in for the Teldera update server (which can't be had): a plain static HTTP server on
# 127.0.0.1 serving update.xml and the stand-in installer (stubs/UpdateInstallerStandIn, built
# into bin/Debug). Point the updater at it with update.ini beside Teldera.Application.exe:
#     url=http://127.0.0.1:PORT/update.xml
# Usage: serve.sh PORT [VERSION [CHECKSUM]]
#   VERSION  offered version (default 2.2.0.0; the program is 2.1.0.0)
#   CHECKSUM MD5 the update.xml announces (default: the installer's own MD5, upper-case hex)
set -e
port=$1
version=${2:-2.2.0.0}
here=$(cd "$(dirname "$0")" && pwd)
installer=${INSTALLER:-$(ls "$here"/../../bin/Debug/UpdateInstallerStandIn.exe "$here"/../../bin/UpdateInstallerStandIn.exe 2>/dev/null | head -1)}
dir=${TMPDIR:-/tmp}/teldera-update-server-$port
rm -rf "$dir"
mkdir -p "$dir"
cp "$installer" "$dir/TelderaSetup.exe"
checksum=${3:-$(md5sum "$dir/TelderaSetup.exe" | cut -d' ' -f1 | tr a-f A-F)}
cat > "$dir/update.xml" <<XML
<?xml version="1.0" encoding="utf-8"?>
<updateinfo>
  <version>$version</version>
  <file checksum="$checksum" source="http://127.0.0.1:$port/TelderaSetup.exe"/>
</updateinfo>
XML
exec python3 -m http.server "$port" --bind 127.0.0.1 --directory "$dir"
