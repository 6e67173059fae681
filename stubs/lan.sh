#!/bin/sh
# Stand-in for the LAN: runs the command given in a network namespace of its own, with loopback and a
# veth pair whose end lan0 holds 10.77.0.1, so that the IDC socket's LAN address and every connection
# stay inside that namespace. Needs root (unshare). MONO_IOMAP=all maps the program's backslash paths.
exec unshare --net --mount sh -c '
  set -e
  mount -t sysfs sysfs /sys
  ip link set lo up
  ip link add lan0 type veth peer name lan1
  ip addr add 10.77.0.1/24 dev lan0
  ip link set lan0 up
  ip link set lan1 up
  export MONO_IOMAP=all
  exec sh -c "$1"' lan "$*"
