#!/usr/bin/env bash
# Builds every project, then runs the tests inside a private network and mount namespace: no packet
# leaves the machine, and the USB test lays its stand-in device under a tmpfs on /sys/bus. Run as root.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build
unshare --net --mount bash -c '
set -e
ip link set lo up
ip link set lo multicast on
ip route add 224.0.0.0/4 dev lo
mount -t tmpfs none /sys/bus
dotnet test --no-build "$@"' bash "$@"
