#!/usr/bin/env bash
# Builds the native stand-ins for the device's Windows CE DLLs (see shared/PLATFORM.md):
# every folder stubs/native/NAME holds the C files of NAME.dll and becomes bin/libNAME.so.
# An optional file "flags" in the folder adds gcc flags; "aliases" lists further names (one a line)
# for the same library, since Linux names are case-sensitive (imgapi.dll / imgApi.dll).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/../bin}
mkdir -p "$out"
for dir in "$here"/native/*/; do
  [ -d "$dir" ] || continue
  name=$(basename "$dir")
  flags=""
  [ -f "$dir/flags" ] && flags=$(cat "$dir/flags")
  gcc -shared -fPIC -O1 -Wall -o "$out/lib$name.so" "$dir"*.c $flags
  if [ -f "$dir/aliases" ]; then
    while read -r alias; do
      [ -n "$alias" ] && ln -sf "lib$name.so" "$out/lib$alias.so"
    done < "$dir/aliases"
  fi
done
