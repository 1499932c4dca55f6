#!/usr/bin/env bash
# Brings MariaDB and Redis up, then serves the program on http://127.0.0.1:5000.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/services.sh
dotnet run --project src/Backend.csproj --urls http://127.0.0.1:5000
