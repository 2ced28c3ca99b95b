#!/usr/bin/env bash
# Construit toute la solution puis lance tous les tests xunit sous Mono.
set -eo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build OCS.slnx -nologo -v q
pkgs=$(dotnet nuget locals global-packages -l | sed "s/^[^:]*: *//")
mono "${pkgs%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" out/Tests.dll -noshadow "$@"
