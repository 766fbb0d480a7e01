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
  mkdir -p "$FA"
  tgz=$(cd "$FA" && npm pack --silent @fortawesome/fontawesome-free@5.15.4)
  tar xzf "$FA/$tgz" -C "$FA" --strip-components=1 package/css package/webfonts
  rm "$FA/$tgz"
fi
