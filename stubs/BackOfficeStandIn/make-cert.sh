#!/usr/bin/env bash
# Makes, once, a test CA and a certificate for 127.0.0.1 and localhost, signed by it, for the
# back-office stand-in's HTTPS, in tests/DeliveryStick.Tests/certs (git-ignored): ca.pem,
# server.pem, server.key. Then trusts the CA system-wide (needs root), so HttpClient accepts
# the stand-in.
set -euo pipefail
dir="$(cd "$(dirname "$0")/../.." && pwd)/tests/DeliveryStick.Tests/certs"
mkdir -p "$dir"
cd "$dir"
if [ ! -f server.pem ] || [ ! -f server.key ] || [ ! -f ca.pem ]; then
    openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:prime256v1 -nodes -days 3650 \
        -subj "/CN=BackOfficeStandIn test CA" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
        -keyout ca.key -out ca.pem
    openssl req -newkey ec -pkeyopt ec_paramgen_curve:prime256v1 -nodes -subj "/CN=localhost" -keyout server.key -out server.csr
    printf '%s\n' "subjectAltName=IP:127.0.0.1,DNS:localhost" "basicConstraints=CA:FALSE" \
        "keyUsage=critical,digitalSignature" "extendedKeyUsage=serverAuth" > server.ext
    openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 825 \
        -extfile server.ext -out server.pem
    rm -f server.csr server.ext ca.srl
fi
cp ca.pem /usr/local/share/ca-certificates/backoffice-standin-ca.crt
update-ca-certificates >/dev/null
echo "certificate for 127.0.0.1/localhost in $dir; its CA is trusted"
