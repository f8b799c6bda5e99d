#!/usr/bin/env bash
# The host program stand-in (FrontHost) as the main terminal, with its servers: builds it, makes a
# throwaway signing certificate (openssl, Mono's certmgr), starts the marking-service and transport-
# module stand-ins on free loopback ports, points the plug-in config at them and runs FrontHost with
# this script's standard input as its commands. When FrontHost exits the servers stop and the
# certificate is taken out of the store again.
# Usage: bash stubs/FrontHost/run.sh [SETTINGS.json [ConfigProperty=value ...]]   (default: main.settings.json beside this script)
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$here/../.."
settings="${1:-$here/main.settings.json}"
run="$here/run"
bin=bin/Debug/net48
mkdir -p "$run"
dotnet build "$here/FrontHost.csproj" -nologo -v q </dev/null >"$run/build.log" 2>&1 || { cat "$run/build.log"; exit 1; }

cert="$run/certificate"
keypairs="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/keypairs"
rm -rf "$cert" && mkdir -p "$cert" "$keypairs"
keypairs_before="$(ls "$keypairs")"
subject="FrontHost test signer $$"
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -keyout "$cert/key.pem" -out "$cert/cert.pem" -subj "/CN=$subject/O=Test" 2>/dev/null
openssl pkcs12 -export -in "$cert/cert.pem" -inkey "$cert/key.pem" -out "$cert/cert.pfx" -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c -p test My "$cert/cert.pfx" </dev/null >/dev/null

cleanup() {
    exec 3>&- 4>&- || true   # the servers stop when their standard input ends
    wait || true
    certmgr -del -c My "$(certmgr -list -c My </dev/null | awk -v cn="CN=$subject," '/Subject Name:/ { hit = index($0, cn) > 0 } hit && /Unique Hash:/ { print $3; exit }')" </dev/null >/dev/null || true
    comm -13 <(echo "$keypairs_before") <(ls "$keypairs") | while read -r pair; do rm -f "$keypairs/$pair"; done
    rm -f "$run/marking.in" "$run/utm.in"
}
trap cleanup EXIT

# NAME FD EXE ARGS...: starts a stand-in under Mono, its standard input a pipe held open on FD.
start_server() {
    local name=$1 fd=$2; shift 2
    rm -f "$run/$name.in" && mkfifo "$run/$name.in"
    mono "$@" <"$run/$name.in" >"$run/$name.log" 2>&1 &
    eval "exec $fd>\"$run/$name.in\""
    for _ in $(seq 100); do grep -q listening "$run/$name.log" && return; sleep 0.1; done
    cat "$run/$name.log" >&2 && exit 1
}
free_port() { python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
marking=$(free_port)
start_server marking 3 "$root/stubs/ChestnyZnakServer/$bin/ChestnyZnakServer.exe" "$marking"
utm=$(free_port)
start_server utm 4 "$root/stubs/UtmServer/$bin/UtmServer.exe" "$utm" "$root/Brarovo.Front.Api.AlcoholMarkingPlugin.Localization/src/UIResources.resx"
echo "run.sh: marking service stand-in on 127.0.0.1:$marking, transport module stand-in on 127.0.0.1:$utm"

mono "$here/$bin/FrontHost.exe" "$settings" \
    ChestnyZnakAddressV3="http://127.0.0.1:$marking/api/v3/true-api" ChestnyZnakAddressV4="http://127.0.0.1:$marking/api/v4/true-api" \
    UtmAddress="http://127.0.0.1:$utm" certificate="$cert/cert.pem" "${@:2}"
