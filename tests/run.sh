#!/bin/sh
# Builds the program, its stand-ins and the tests, then runs the tests under Mono in a network
# namespace of their own: loopback, and a veth pair that stands for the LAN, so that the IDC socket
# listens on an address of that namespace alone.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/veltelix.Tests
exec unshare --net --mount sh -c '
  set -e
  mount -t sysfs sysfs /sys
  ip link set lo up
  ip link add lan0 type veth peer name lan1
  ip addr add 10.77.0.1/24 dev lan0
  ip link set lan0 up
  ip link set lan1 up
  MONO_IOMAP=all dotnet test --no-build tests/veltelix.Tests'
