#!/bin/bash
# Builds the library and runs all tests under Mono. Starts a local MariaDB on 127.0.0.1 for the
# catalogue tests when none answers (run as root, after the install step of the README).
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export MITERIA_TEST_DB="${MITERIA_TEST_DB:-Server=127.0.0.1;Port=3306;Uid=miteria;Pwd=miteria;SslMode=None;AllowPublicKeyRetrieval=true}"
if ! mysql --protocol=tcp -h 127.0.0.1 -u miteria -pmiteria -N -e "SELECT @@lower_case_table_names" 2>/dev/null | grep -qx 1; then
  # A server started without these settings (by the package, say) is stopped first.
  mysqladmin shutdown >/dev/null 2>&1 || true
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld 2>/dev/null || true
  if [ ! -d /var/lib/mysql/mysql ]; then mariadb-install-db --user=mysql >/dev/null; fi
  (mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 --lower-case-table-names=1 >/tmp/miteria-mariadb.log 2>&1 &)
  for i in $(seq 1 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
  mysql -e "CREATE USER IF NOT EXISTS 'miteria'@'127.0.0.1' IDENTIFIED BY 'miteria'; CREATE USER IF NOT EXISTS 'miteria'@'localhost' IDENTIFIED BY 'miteria'; GRANT ALL ON *.* TO 'miteria'@'127.0.0.1'; GRANT ALL ON *.* TO 'miteria'@'localhost'; FLUSH PRIVILEGES;"
fi
dotnet build examples/MiteRia.Example
dotnet test tests/MiteRia.Tests "$@"
