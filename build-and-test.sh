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

xvfb-run -a dotnet test RevitSuite.slnx --no-build
