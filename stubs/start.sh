#!/usr/bin/env bash
# Starts the stand-ins the library runs against, afresh each time:
# MariaDB playing SQL Server (db/schema.sql + stubs/sqlserver.sql), and the licence and statistics
# web services (stubs/webservices) served by fastcgi-mono-server4 behind nginx on port 80,
# with the services' host names mapped to this machine in /etc/hosts.
set -euo pipefail
DIR=$(cd "$(dirname "$0")/.." && pwd)
NGINX_PREFIX=/tmp/sytavan-nginx

if ! command -v mono >/dev/null || ! command -v mariadbd >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null || ! command -v ping >/dev/null; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mariadb-server mono-fastcgi-server4 nginx-light iputils-ping >/dev/null
fi

# host names of the services, to this machine
for strHost in www.fornitore-eu.example www.fornitore-it.example www.sytavan.eu www.sytavan.it; do
	grep -q " $strHost\$" /etc/hosts || echo "127.0.0.1 $strHost" >> /etc/hosts
done

# MariaDB, its databases and the application's users
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql < "$DIR/db/schema.sql"
for strDb in ARCPROC BUSDEMO; do
	mysql "$strDb" < "$DIR/stubs/sqlserver.sql"
done
mysql <<'EOF'
CREATE USER IF NOT EXISTS 'sytavan'@'%' IDENTIFIED BY 'Sytavan2026';
CREATE USER IF NOT EXISTS 'bususer'@'%' IDENTIFIED BY 'Bususer2026';
GRANT ALL ON ARCPROC.* TO 'sytavan'@'%', 'bususer'@'%';
GRANT ALL ON BUSDEMO.* TO 'sytavan'@'%', 'bususer'@'%';
GRANT ALL ON msdb.* TO 'sytavan'@'%', 'bususer'@'%';
EOF

# web services: fastcgi-mono-server4 behind nginx
pkill -f "fastcgi-mono-server4.exe" && sleep 1 || true
nohup fastcgi-mono-server4 /applications=/:"$DIR/stubs/webservices" /socket=tcp:127.0.0.1:9000 >/tmp/sytavan-fastcgi.log 2>&1 &
mkdir -p "$NGINX_PREFIX/logs"
ln -sfn "$DIR/stubs/webservices" "$NGINX_PREFIX/webservices"
service nginx stop >/dev/null 2>&1 || true
nginx -p "$NGINX_PREFIX" -c "$DIR/stubs/nginx.conf" -s stop >/dev/null 2>&1 || true
sleep 1
nginx -p "$NGINX_PREFIX" -c "$DIR/stubs/nginx.conf"

# returns when both services answer with their WSDL
for strUrl in http://www.fornitore-eu.example/WebLiveService/WLService.asmx http://www.sytavan.eu/SBC_WebService/service1.asmx; do
	for i in $(seq 1 60); do
		curl -sf "$strUrl?WSDL" | grep -q "wsdl:definitions" && break
		[ "$i" = 60 ] && { echo "no answer from $strUrl" >&2; exit 1; }
		sleep 2
	done
done
echo "stand-ins started"
