#!/bin/sh
# Setup script of the tool controller. GuideMaster uploads it to the install folder
# (Remote/SystemUpdate.cs) when its own script_version is higher, and runs it over SSH
# (Remote/ScriptCommands.cs, Remote/ScriptUpdate.cs):
#   usbpower on|off
#   autorestart set <hour> <minute> | autorestart off | autorestart get   (get prints H:MM, ":" when off)
#   controller install <package.tar.bz2> <version>   (version: first line of the package's check file)
# Exit code 0 is okay; GuideMaster reports exit code n as error 1000+n.
script_version=1.0.0

install_dir=$(cd "$(dirname "$0")" && pwd)
controller_dir="$(dirname "$install_dir")/controller766"
cron_file=/etc/cron.d/autorestart

usbpower() {
	case "$1" in
		on)  value=1 ;;
		off) value=0 ;;
		*)   return 2 ;;
	esac
	for f in /sys/bus/usb/devices/usb*/authorized; do
		echo $value | sudo tee "$f" >/dev/null || return 3
	done
}

autorestart() {
	case "$1" in
		set)
			[ -n "$2" ] && [ -n "$3" ] || return 2
			echo "$3 $2 * * * root $install_dir/autoreboot.sh" | sudo tee "$cron_file" >/dev/null || return 3
			;;
		off)
			sudo rm -f "$cron_file" || return 3
			;;
		get)
			if [ -f "$cron_file" ]; then
				read -r minute hour rest < "$cron_file"
				echo "$hour:$(printf '%02d' "$minute")"
			else
				echo ":"
			fi
			;;
		*)
			return 2
			;;
	esac
}

controller() {
	[ "$1" = install ] || return 2
	package="$2"
	version="$3"
	[ -f "$package" ] || return 4
	[ -n "$version" ] || return 5
	killall Controller766 2>/dev/null
	mkdir -p "$controller_dir" || return 6
	tar -xjf "$package" -C "$controller_dir" || return 7
	rm -f "$package"
	nohup "$controller_dir/Controller766" </dev/null >/dev/null 2>&1 &
	return 0
}

command="$1"
[ $# -gt 0 ] && shift
case "$command" in
	usbpower)    usbpower "$@" ;;
	autorestart) autorestart "$@" ;;
	controller)  controller "$@" ;;
	*)           echo "usage: $0 usbpower|autorestart|controller ..." >&2; exit 1 ;;
esac
exit $?
