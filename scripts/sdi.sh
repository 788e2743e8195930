#!/usr/bin/env bash
# Makes what the SDI massive download needs to run against the stand-in (stubs/RemoteServices), idempotent:
# the SDI client certificate where App.config's SDIMassive:Local:CertificatePath looks, and in the stand-in's
# data folder (first argument) the EU-QES signer certificate and the account whose encrypted username and
# password App.config's EUQES:Local:* keys hold. PFX files with the legacy encryption Mono reads.
set -e
DATA="${1:-/var/tmp/smart/remote}"
pfx() {
  [ -f "$1" ] && return
  mkdir -p "$(dirname "$1")"
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=$2" -keyout "$1.key" -out "$1.crt" 2>/dev/null
  openssl pkcs12 -export -in "$1.crt" -inkey "$1.key" -out "$1" -passout pass:smart \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  rm -f "$1.key" "$1.crt"
}
pfx /var/tmp/smart/sdi/client.p12 "SMART SDI client"
pfx "$DATA/euqes/signer.pfx" "SMART EU-QES signer"
echo smart > "$DATA/euqes/signer-password.txt"
echo '{"username":"smart-signer","password":"smart-signer-password"}' > "$DATA/euqes/account.json"
mkdir -p "$DATA/sdi/corrispettivi"
