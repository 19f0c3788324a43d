#!/usr/bin/env bash
# Builds every project of the solution and runs all tests, installing what is missing first.
# Usage: ./build.sh [test filter], e.g. ./build.sh "Category!=Database"
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete </dev/null
fi
# PowerShell, to which the System.Management.Automation stand-in hands scripts on.
export PATH="$PATH:$HOME/.dotnet/tools"
if ! command -v pwsh >/dev/null; then
  dotnet tool install --global PowerShell --version 7.6.10
fi
export MONO_IOMAP=all
dotnet test Velvenor.NetCim6.sln ${1:+--filter "$1"}
