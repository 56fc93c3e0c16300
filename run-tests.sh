#!/usr/bin/env bash
# Builds every project of the solution and runs every test, starting the local servers the tests need.
set -euo pipefail
cd "$(dirname "$0")"

# --- servers ---
001_ADHelperCmdlet/tests/slapd/start-slapd.sh
rabbitmqctl -q status >/dev/null 2>&1 || service rabbitmq-server start   # RabbitMQ broker for 003's tests

dotnet build Backend.sln
dotnet test Backend.sln --no-build
