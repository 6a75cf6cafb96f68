#!/usr/bin/env bash
# Stand-in setup for stubs/WebService, the cloud service stand-in: makes a certificate for
# localhost and the fixed host names the code calls, trusts it (Debian's store, which also feeds
# Mono's through ca-certificates-mono) and points those names at 127.0.0.1 in /etc/hosts.
# Idempotent; run as root.
set -euo pipefail
hosts="app.modelhub.example sharedfiles.example shared-files.example bim-server.example parameters.example shared-parameters.example"
crt=/usr/local/share/ca-certificates/stubs-webservice.crt
key=/etc/ssl/private/stubs-webservice.key

fresh=1
for h in localhost $hosts; do
  [ -s "$crt" ] && [ -s "$key" ] && openssl x509 -in "$crt" -noout -checkhost "$h" | grep -q "does match" || fresh=0
done
if [ $fresh = 0 ]; then
  mkdir -p "$(dirname "$key")"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=stubs-webservice" -keyout "$key" -out "$crt" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1$(printf ',DNS:%s' $hosts)" -addext "basicConstraints=critical,CA:TRUE" 2>/dev/null
  update-ca-certificates >/dev/null
fi

for h in $hosts; do
  grep -qE "^127\.0\.0\.1[[:space:]]+$h\$" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done
