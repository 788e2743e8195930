#!/usr/bin/env bash
# Lays Debian's chromium (/usr/bin/chromium) where Microsoft.Playwright looks for its browsers, so the
# service never downloads one at run time (idempotent; honours PLAYWRIGHT_BROWSERS_PATH and NUGET_PACKAGES).
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
CSPROJ="$ROOT/002_SMART/SMART.AlertsService.csproj"
VER=$(sed -n 's/.*"Microsoft.Playwright" Version="\([^"]*\)".*/\1/p' "$CSPROJ")
PW="${NUGET_PACKAGES:-$HOME/.nuget/packages}/microsoft.playwright/$VER/.playwright"
[ -d "$PW" ] || dotnet restore "$CSPROJ" >/dev/null
case "$(uname -m)" in aarch64|arm64) PLAT=linux-arm64 ;; *) PLAT=linux-x64 ;; esac
# The package's own driver names the executables it launches; each becomes a link to Debian's chromium.
"$PW/node/$PLAT/node" -e '
  const { registry } = require(process.argv[1] + "/lib/server/registry/index.js");
  for (const n of ["chromium", "chromium-headless-shell"]) console.log(registry.findExecutable(n).executablePath());
' "$PW/package" | while read -r exe; do
  mkdir -p "$(dirname "$exe")"
  ln -sfn /usr/bin/chromium "$exe"
  : > "$(dirname "$(dirname "$exe")")/INSTALLATION_COMPLETE"
done
