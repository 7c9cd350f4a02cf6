#!/usr/bin/env bash
# What the start and test commands share: install what the sites need, build everything,
# start the SQL Server stand-in, fastcgi-mono-server4 and nginx, and stop them again.
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=${RUN_DIR:-/tmp/callboard-run}
PIDS=()

install()
{
	local missing=()
	for package in mono-devel mono-fastcgi-server4 nginx-light; do
		dpkg -s "$package" > /dev/null 2>&1 || missing+=("$package")
	done
	if [ ${#missing[@]} -gt 0 ]; then
		apt-get update -qq
		DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" > /dev/null
	fi
}

build()
{
	for project in stubs/SqlServer/SqlServer.csproj 001_cominterop/cominterop.csproj 002_gg/gg.csproj \
		003_MelteDor/example/Example.csproj tests/Tests.csproj; do
		dotnet build -nologo -v q "$ROOT/$project"
	done
}

# Waits until the command succeeds, at most 120 seconds.
wait_for()
{
	for _ in $(seq 120); do
		if "$@" > /dev/null 2>&1; then return 0; fi
		sleep 1
	done
	echo "not ready: $*" >&2
	return 1
}

start()
{
	local upload
	upload=$(sed -n 's/.*key="UploadPath" value="\([^"]*\)".*/\1/p' "$ROOT/002_gg/src/Web.config")
	mkdir -p "$RUN" "$upload"
	dotnet "$ROOT/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" \
		"$ROOT/001_cominterop/sql/products.sql" "$ROOT/002_gg/sql/CallBoard.sql" > "$RUN/sqlserver.log" 2>&1 &
	PIDS+=($!)
	wait_for bash -c 'echo > /dev/tcp/127.0.0.1/1433'
	MONO_IOMAP=all fastcgi-mono-server4 /applications=/cominterop:"$ROOT/001_cominterop/src",/gg:"$ROOT/002_gg/src" \
		/socket=tcp:127.0.0.1:9000 > "$RUN/fastcgi.log" 2>&1 &
	PIDS+=($!)
	nginx -p "$RUN" -c "$ROOT/scripts/nginx.conf" > "$RUN/nginx.log" 2>&1 &
	PIDS+=($!)
	wait_for curl -sf http://127.0.0.1:8080/cominterop/WebForm1.aspx
	wait_for curl -sf http://127.0.0.1:8080/gg/winOpreator.aspx
}

stop()
{
	if [ ${#PIDS[@]} -gt 0 ]; then
		kill "${PIDS[@]}" 2> /dev/null || true
		wait 2> /dev/null || true
	fi
}
