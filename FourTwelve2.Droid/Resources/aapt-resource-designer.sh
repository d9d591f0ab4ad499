#!/usr/bin/env bash
# Makes Resource.designer.cs from the resources here with Debian's aapt (packages aapt and
# android-framework-res), as the Xamarin.Android build does: file names are lower-cased for aapt,
# and the ids it gives keep the names' own case.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
for f in "$here"/*/*; do
  [ -f "$f" ] || continue
  dir=$(basename "$(dirname "$f")")
  mkdir -p "$work/res/$dir"
  cp "$f" "$work/res/$dir/$(basename "$f" | tr 'A-Z' 'a-z')"
done
aapt package -f -m -M "$here/../Properties/AndroidManifest.xml" -S "$work/res" \
  -I /usr/share/android-framework-res/framework-res.apk -J "$work" --output-text-symbols "$work"
{
  echo "// Made by aapt-resource-designer.sh from aapt's R.txt; do not edit."
  echo "namespace FourTwelve2.Droid"
  echo "{"
  echo "    public partial class Resource"
  echo "    {"
  for type in $(cut -d' ' -f2 "$work/R.txt" | grep -v styleable | sort -u); do
    echo "        public partial class ${type^}"
    echo "        {"
    grep "^int $type " "$work/R.txt" | while read -r _ _ name id; do
      orig=$(ls "$here/$type" 2>/dev/null | grep -ix "$name\.[a-z]*" | head -1 | sed 's/\.[a-z]*$//' || true)
      echo "            public const int ${orig:-$name} = $id;"
    done
    echo "        }"
  done
  echo "    }"
  echo "}"
} > "$here/Resource.designer.cs"
