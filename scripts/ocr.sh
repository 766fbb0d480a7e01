#!/usr/bin/env bash
# Runs the OCR program once: build, database, then PELBENEX.OCR.exe from the run folder var/ocr.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
OCR=$ROOT/003_PELBENEXOCR/src/PELBENEX.OCR
RUN=$ROOT/var/ocr
dotnet build "$OCR/PELBENEX.OCR.csproj" -v q -nologo >/dev/null
"$ROOT/scripts/db.sh"
mkdir -p "$RUN" "$ROOT"/var/files/{documents,images}
sed "s#@VAR@#$ROOT/var#g" "$ROOT/003_PELBENEXOCR/src/PDIOCRConfiguration.data.sample" >"$RUN/C:\\PELBENEX\\PDIOCRConfiguration.data"
cd "$RUN"
exec mono "$OCR/bin/Debug/net48/PELBENEX.OCR.exe"
