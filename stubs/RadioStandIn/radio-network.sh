#!/bin/sh
# Part of the radio stand-in: the network the radio and the library meet on. Run inside
# `unshare -n -m` (a network namespace and a mount namespace of their own), it brings up the
# loopback, where the stand-in's services listen, and a veth pair standing in for the Wi-Fi adapter
# (the DNS-SD detector joins the mDNS group on every adapter but the loopback), with the route to
# the multicast groups; sysfs is mounted again so that the adapters' state is this namespace's.
# Then it runs the command it is given.
set -e
mount -t sysfs sysfs /sys
ip link set lo up
ip link add standin0 type veth peer name standin1
ip addr add 169.254.1.1/16 dev standin0
ip link set standin1 up
ip link set standin0 up
ip route add 224.0.0.0/4 dev standin0
exec "$@"
