#!/usr/bin/env bash
# Builds every project of the solution and runs all tests, installing what is missing first.
# Usage: ./build.sh [test filter], e.g. ./build.sh "Category!=Database"
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete </dev/null
fi
# wimtools: the DISM stand-in (stubs/Microsoft.Dism) reads, extracts and commits WIM images with wimlib-imagex.
if ! command -v wimlib-imagex >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y wimtools </dev/null
fi
# sqlite3: 032's build makes the handler's empty log database, OsdHandler.sdf, with it.
if ! command -v sqlite3 >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y sqlite3 </dev/null
fi
# PowerShell, to which the System.Management.Automation stand-in hands scripts on.
export PATH="$PATH:$HOME/.dotnet/tools"
if ! command -v pwsh >/dev/null; then
  dotnet tool install --global PowerShell --version 7.6.10
fi
export MONO_IOMAP=all
dotnet test Velvenor.NetCim6.sln ${1:+--filter "$1"}
