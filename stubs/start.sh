#!/bin/bash
# Starts the program on this machine with what it needs from stubs/: the lightning-warning server
# stand-in on loopback, a local SMTP server (prints every e-mail it receives), the SMS gateway
# stand-ins' folder, and the Mono registry's Run key that every Windows PC has. Without a DISPLAY it
# starts Xvfb on :99 (screenshots: DISPLAY=:99 import -window root shot.png).
set -e
cd "$(dirname "$0")/.."
for project in stubs/*/*.csproj WelveRen.csproj; do
    dotnet build "$project" -nologo -v q
done
export RUN_DIR="${RUN_DIR:-$HOME/.lwm-run}"
export SMS_GATEWAY_DIR="${SMS_GATEWAY_DIR:-$RUN_DIR/sms-gateway}"
mkdir -p "$RUN_DIR" "$SMS_GATEWAY_DIR" "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
[ -f "$SMS_GATEWAY_DIR/credit" ] || echo 100 > "$SMS_GATEWAY_DIR/credit"
# Discovery goes to this machine only, not to the program's default, the network's broadcast address:
# the ini setting [LWServer] DiscoveryAddress, written when the key is missing.
ini="${XDG_DATA_HOME:-$HOME/.local/share}/Bratevel/Lightning Works Messenger/WelveRen.ini"
mkdir -p "$(dirname "$ini")"
awk '/^[ \t]*\[/ { s = tolower($0) ~ /^[ \t]*\[[ \t]*lwserver[ \t]*\][ \t]*$/ } s && tolower($0) ~ /^[ \t]*discoveryaddress[ \t]*=/ { f = 1 } END { exit !f }' \
    "$ini" 2>/dev/null || printf '[LWServer]\nDiscoveryAddress=127.0.0.1\n' >> "$ini"
if [ -z "$DISPLAY" ]; then
    Xvfb :99 >/dev/null 2>&1 &
    export DISPLAY=:99
    sleep 1
fi
# The web APIs of the SMS providers (Twilio) cannot be reached from here: their requests go to a
# closed loopback port, so nothing leaves this machine.
export https_proxy=http://127.0.0.1:9 http_proxy=http://127.0.0.1:9
trap 'kill $(jobs -p) 2>/dev/null' EXIT
python3 -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > "$RUN_DIR/smtp.log" 2>&1 &
# Every line appended to server-input.txt goes to the connected messengers.
: > "$RUN_DIR/server-input.txt"
tail -n0 -f "$RUN_DIR/server-input.txt" | mono stubs/LWServerStandIn/bin/Debug/net48/LWServerStandIn.exe > "$RUN_DIR/server.log" 2>&1 &
MONO_IOMAP=all mono bin/Debug/net48/WelveRen.exe "$@"
