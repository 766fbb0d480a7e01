#!/usr/bin/env bash
# Installs the Debian packages PELBENEX needs (skips what is installed), and Font Awesome 5 into the web root.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
pkgs=(mono-complete mono-fastcgi-server4 nginx-light mariadb-server tesseract-ocr tesseract-ocr-spa)
missing=()
for p in "${pkgs[@]}"; do dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p"); done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi
FA=$ROOT/001_PELBENEXWeb/src/PELBENEX.Web/fontawesome
if [ ! -f "$FA/css/all.min.css" ]; then
  tmp=$(mktemp -d)
  (cd "$tmp" && npm pack --silent @fortawesome/fontawesome-free@5.15.4 >/dev/null && tar xzf fortawesome-fontawesome-free-5.15.4.tgz)
  mkdir -p "$FA"
  cp -r "$tmp/package/css" "$tmp/package/webfonts" "$FA/"
  rm -rf "$tmp"
fi
