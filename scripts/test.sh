#!/usr/bin/env bash
# The test command: installs, builds, starts the sites and the SQL Server stand-in, runs all tests, stops.
source "$(dirname "$0")/common.sh"
install
build
trap stop EXIT
start
dotnet test --no-build "$ROOT/tests/Tests.csproj"
