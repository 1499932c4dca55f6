#!/usr/bin/env bash
# Brings up what the program needs on this machine: MariaDB on 127.0.0.1:3306 and Redis on
# 127.0.0.1:6379. Installs them when missing, starts them when not running and creates the
# database login. Idempotent, asks nothing.
set -euo pipefail
SUDO=""; [ "$(id -u)" -eq 0 ] || SUDO="sudo"

if ! command -v mariadbd >/dev/null 2>&1 || ! command -v redis-server >/dev/null 2>&1; then
  export DEBIAN_FRONTEND=noninteractive
  $SUDO apt-get update -qq
  $SUDO apt-get install -y -qq mariadb-server redis-server >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  $SUDO mkdir -p /run/mysqld && $SUDO chown mysql:mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || $SUDO mariadb-install-db --user=mysql >/dev/null
  $SUDO sh -c 'nohup mariadbd-safe --user=mysql --bind-address=127.0.0.1 >/dev/null 2>&1 &'
  for _ in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

if ! redis-cli -h 127.0.0.1 ping >/dev/null 2>&1; then
  $SUDO redis-server --bind 127.0.0.1 --port 6379 --save '' --dir /tmp --daemonize yes >/dev/null
  for _ in $(seq 30); do redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 && break; sleep 1; done
fi

# The login the settings name; it may create the program's databases (the tests make their own).
$SUDO mariadb -e "CREATE USER IF NOT EXISTS 'norlavo'@'localhost' IDENTIFIED BY 'norlavo';
CREATE USER IF NOT EXISTS 'norlavo'@'127.0.0.1' IDENTIFIED BY 'norlavo';
GRANT ALL PRIVILEGES ON *.* TO 'norlavo'@'localhost'; GRANT ALL PRIVILEGES ON *.* TO 'norlavo'@'127.0.0.1';
FLUSH PRIVILEGES;"

# Consul's key-value API: the stand-in in stubs/Consul on 127.0.0.1:8500 (setting ConsulAddress).
if ! (exec 3<>/dev/tcp/127.0.0.1/8500) 2>/dev/null; then
  nohup python3 "$(dirname "$0")/../stubs/Consul/consul_kv.py" 8500 >/dev/null 2>&1 &
  for _ in $(seq 30); do (exec 3<>/dev/tcp/127.0.0.1/8500) 2>/dev/null && break; sleep 0.2; done
fi
