#!/usr/bin/env bash
# Builds the whole solution and runs all tests under mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build FrontDisplay.slnx
mono tests/bin/Debug/net48/xunit.console.exe tests/bin/Debug/net48/FrontDisplay.Tests.dll -noshadow
