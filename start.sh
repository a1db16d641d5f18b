#!/usr/bin/env bash
# Builds the back end and serves it at http://127.0.0.1:8080/ (PORT sets another port): Debian's
# nginx in front of fastcgi-mono-server4 serving src/FacebookLeadAdsWebhooks, with the stand-ins
# of stubs/ beside them. Ctrl-C stops them all.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
app="$root/src/FacebookLeadAdsWebhooks"
port=${PORT:-8080}
run=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true; wait || true; rm -rf "$run"' EXIT
trap 'exit 130' INT TERM

dotnet build "$app" -nologo -v q
dotnet build "$root/stubs" -nologo -v q

dotnet "$root/stubs/bin/Stubs.dll" 14330 18080 &
pids+=($!)

cd "$app"
fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9000 &
pids+=($!)

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    server {
        listen 127.0.0.1:$port;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" &
pids+=($!)

echo "Serving at http://127.0.0.1:$port/"
wait
