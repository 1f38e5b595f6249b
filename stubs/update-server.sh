#!/usr/bin/env bash
# Stand-in for the update server that hosts the updater's zips (VersionInfo.DownloadUrl):
# a static file server on loopback. Usage: stubs/update-server.sh <folder> [port]
set -euo pipefail
exec python3 -m http.server "${2:-8765}" --bind 127.0.0.1 --directory "$1"
