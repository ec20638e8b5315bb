#!/bin/bash
# Stand-in for a connected iPod (a device): attaches stubs/ipod, a folder laid out like an
# iPod, as a drive by bind-mounting it on a mount point (as root), and detaches it again.
# Usage: stubs/ipod.sh attach|detach [mount point, /mnt/ipod by default]
set -e
point=${2:-/mnt/ipod}
case "$1" in
attach) mkdir -p "$point" && mount --bind "$(dirname "$(readlink -f "$0")")/ipod" "$point" ;;
detach) umount "$point" ;;
*) echo "usage: $0 attach|detach [mount point]" >&2; exit 2 ;;
esac
