#!/usr/bin/env bash
# The start command: serves http://127.0.0.1:8080/cominterop/ and /gg/ until stopped (Ctrl+C).
source "$(dirname "$0")/common.sh"
install
build
trap stop EXIT
trap 'exit 0' INT TERM
start
echo "serving http://127.0.0.1:8080/cominterop/WebForm1.aspx and http://127.0.0.1:8080/gg/winOpreator.aspx; Ctrl+C stops"
wait
