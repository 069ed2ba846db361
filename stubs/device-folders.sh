#!/usr/bin/env bash
# Stand-in for the device's folders. The code names \Program Files\Zenrolin\... and \Windows\...;
# under MONO_IOMAP=all these are /Program Files/Zenrolin and /Windows. This lays them out for the
# bin/ of the checkout this script is in (run it again after a build adds files to bin/):
# - /Program Files/Zenrolin holds a link to every file of bin/ (programs, library, native stand-ins),
#   except Config.exe, which is a launcher running bin/Config.exe: RemNetProxy starts
#   \Program Files\Zenrolin\Config.exe, and Mono runs a managed exe given by such a path as a path
#   under the current folder (its own folder and its dlls are then not found); a plain executable
#   it runs from the mapped path.
# - /Windows/RemNet.exe -> bin/RemNet.exe (the dial-up program's stand-in).
set -euo pipefail
bin=$(cd "$(dirname "$0")/.." && pwd)/bin
app="/Program Files/Zenrolin"
mkdir -p "/Program Files" /Windows
[ -L "$app" ] && rm "$app"
mkdir -p "$app"
find "$app" -maxdepth 1 -type l -delete
for f in "$bin"/*; do
  ln -sfn "$f" "$app/$(basename "$f")"
done
rm -f "$app/Config.exe"
printf '#!/bin/sh\nexec mono "%s/Config.exe" "$@"\n' "$bin" > "$app/Config.exe"
chmod +x "$app/Config.exe"
ln -sf "$bin/RemNet.exe" /Windows/RemNet.exe
