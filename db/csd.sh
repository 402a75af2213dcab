#!/bin/bash
# Makes a CSD (Certificado de Sello Digital) for tests and the example, as the SAT issues them:
# a DER certificate whose serial is the ASCII digits of its number and whose subject carries
# "RFC / CURP" in x500UniqueIdentifier, and its key as password-protected PKCS#8 DER.
#   db/csd.sh <folder> <RFC> <password> [<20-digit certificate number>]
set -e
dir=$1; rfc=$2; pass=$3; numero=${4:-30001000000500003416}
mkdir -p "$dir"
serial=$(printf '%s' "$numero" | od -An -tx1 | tr -d ' \n')
tmp=$(mktemp -d)
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$tmp/key.pem" -days 3650 -set_serial "0x$serial" \
  -subj "/CN=$rfc/O=$rfc/2.5.4.45=$rfc \/ XAXX010101HNEXXXA4" -outform DER -out "$dir/$rfc.cer" 2> /dev/null
openssl pkcs8 -topk8 -inform PEM -in "$tmp/key.pem" -outform DER -out "$dir/$rfc.key" -passout "pass:$pass"
rm -rf "$tmp"
