#!/usr/bin/env bash
# Construit toute la solution puis lance tous les tests xunit sous Mono (fenêtres sous Xvfb).
set -eo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build OCS.slnx -nologo -v q
pkgs=$(dotnet nuget locals global-packages -l | sed "s/^[^:]*: *//")
xvfb=(); [ -n "${DISPLAY:-}" ] || xvfb=(xvfb-run -a -s "-screen 0 1280x1024x24")
"${xvfb[@]}" mono "${pkgs%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" out/Tests.dll -noshadow "$@"
