#!/usr/bin/env bash
# Builds the whole suite and runs all its tests on a Debian machine, installing what is missing.
# Run as root (it installs Debian packages and writes /etc/hosts); see README.md.
set -euo pipefail
cd "$(dirname "$0")"

# Debian packages: Mono runs the net48 assemblies, Xvfb the WinForms parts, pyftpdlib is the local
# FTP server of the Toolkit tests.
need=()
for p in mono-complete xvfb xauth ca-certificates-mono python3-pyftpdlib; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${need[@]}"
fi

dotnet build RevitSuite.slnx

# Local servers the tests talk to; stopped when this script ends.
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
ftproot=$(mktemp -d)
mkdir -p "$ftproot/docs/sub" && echo "ftp file" > "$ftproot/docs/readme.txt" && echo "nested" > "$ftproot/docs/sub/inner.txt"
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -d "$ftproot" -u tester -P secret >/dev/null 2>&1 & pids+=($!)
export TOOLKIT_TEST_FTP="127.0.0.1:2121"
# The cloud service stand-in (HTTPS 443, HTTP 80) for localhost and the code's fixed host names.
bash stubs/setup-hosts.sh
dotnet stubs/WebService/bin/Debug/WebService.dll >/dev/null & pids+=($!)
for i in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break; sleep 1; done

xvfb-run -a dotnet test RevitSuite.slnx --no-build
