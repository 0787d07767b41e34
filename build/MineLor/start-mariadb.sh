#!/usr/bin/env bash
# Starts MineLor (or MineLor.SUPTO: `bash build/MineLor/start-mariadb.sh MineLor.SUPTO`) on MariaDB:
# starts the server on 127.0.0.1 when it is not running (as root, like .ci/run), makes the user
# minelor for the database minelor, points the program's configuration at it when it has none,
# and runs the program under xvfb-run when there is no display.
set -euo pipefail
cd "$(dirname "$0")/../.."
program="${1:-MineLor}"
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mariadbd-safe --user=mysql --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for _ in $(seq 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE USER IF NOT EXISTS 'minelor'@'127.0.0.1' IDENTIFIED BY 'minelor';
  GRANT ALL PRIVILEGES ON \`minelor\`.* TO 'minelor'@'127.0.0.1';"
folder="${XDG_CONFIG_HOME:-$HOME/.config}/MineLor"
[ "$program" = MineLor.SUPTO ] && folder="$folder SUPTO"
config="$folder/$program.exe.config"
if [ ! -f "$config" ]; then
  mkdir -p "$folder"
  cat > "$config" <<EOF
<configuration><appSettings>
  <add key="DbProvider" value="Warehouse.Data.MySQL.DataProvider" />
  <add key="DbServer" value="127.0.0.1" />
  <add key="DbUser" value="minelor" />
  <add key="DbPassword" value="minelor" />
  <add key="DbDatabase" value="minelor" />
</appSettings></configuration>
EOF
fi
run=()
[ -z "${DISPLAY:-}" ] && run=(xvfb-run -a)
exec "${run[@]}" mono "build/$program/bin/Debug/net48/$program.exe"
