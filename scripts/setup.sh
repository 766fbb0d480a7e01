#!/usr/bin/env bash
# Installs the Debian packages PELBENEX needs (skips what is installed).
set -euo pipefail
pkgs=(mono-complete mono-fastcgi-server4 nginx-light mariadb-server tesseract-ocr tesseract-ocr-spa)
missing=()
for p in "${pkgs[@]}"; do dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p"); done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi
