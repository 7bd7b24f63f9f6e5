#!/bin/sh
# Usage: runroot.sh <install folder>/ <password>
# Runs root.sh of the install folder as root; sudo reads the password from stdin.
echo "$2" | sudo -S sh "${1%/}/root.sh" "$1"
