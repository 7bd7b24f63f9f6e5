#!/bin/sh
# Run as root by runroot.sh: puts the system files uploaded to the install folder in place.
dir="${1%/}"
if [ -f "$dir/010_stw-nopasswd" ]; then
	install -m 0440 "$dir/010_stw-nopasswd" /etc/sudoers.d/010_stw-nopasswd || exit 2
fi
if [ -f "$dir/40-ipv6.conf" ]; then
	install -m 0644 "$dir/40-ipv6.conf" /etc/sysctl.d/40-ipv6.conf || exit 3
	sysctl -p /etc/sysctl.d/40-ipv6.conf >/dev/null
fi
for f in dhcpcd_stw_dhcp.conf dhcpcd_stw_static.conf; do
	if [ -f "$dir/$f" ]; then
		install -m 0644 "$dir/$f" "/etc/$f" || exit 4
	fi
done
exit 0
