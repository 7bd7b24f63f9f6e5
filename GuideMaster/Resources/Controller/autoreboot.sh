#!/bin/sh
# Reboots the controller; run by cron at the time set with
# "setup766controller.sh autorestart set <hour> <minute>".
script_version=1.0.0

sync
/sbin/reboot
