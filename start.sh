#!/usr/bin/env bash
# Starts BBSv1: the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433, fastcgi-mono-server4
# serving BBSv1 at / on 127.0.0.1:9000, and nginx on 127.0.0.1:8080. Ctrl-C (or TERM) stops all three.
# Usage: ./start.sh [DATAFILE]   (default: data/bbs.db; a new file gets BBSv1/sql/BBSv1.sql first)
set -u
root=$(cd "$(dirname "$0")" && pwd)
data=${1:-$root/data/bbs.db}
mkdir -p "$(dirname "$data")"
run=$(mktemp -d)
pids=""
stop() { kill $pids 2>/dev/null; wait 2>/dev/null; rm -rf "$run"; }
trap 'stop; exit 0' INT TERM
trap stop EXIT
wait_port() { for i in $(seq 1 300); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; exit 1; }

mono "$root/stubs/SqlServer/bin/Debug/net48/SqlServer.exe" "$data" "$root/BBSv1/sql/BBSv1.sql" 1433 &
pids="$pids $!"
wait_port 1433
fastcgi-mono-server4 /applications=/:"$root/BBSv1" /socket=tcp:127.0.0.1:9000 /printlog=false &
pids="$pids $!"
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log stderr;
events { worker_connections 256; }
http {
	access_log off;
	client_body_temp_path $run/body;
	fastcgi_temp_path $run/fastcgi;
	proxy_temp_path $run/proxy;
	uwsgi_temp_path $run/uwsgi;
	scgi_temp_path $run/scgi;
	server {
		listen 127.0.0.1:8080;
		root $root/BBSv1;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:9000;
		}
	}
}
CONF
nginx -c "$run/nginx.conf" -p "$run" -g 'daemon off;' &
pids="$pids $!"
wait_port 8080
echo "BBSv1: http://127.0.0.1:8080/BBS.aspx"
wait
