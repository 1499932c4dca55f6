#!/usr/bin/env bash
# Brings MariaDB and Redis up, then runs every test of the solution.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/services.sh
dotnet test Backend.sln
