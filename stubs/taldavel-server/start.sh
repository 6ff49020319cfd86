#!/bin/bash
# Starts the TALDAVEL sign-in stand-in on 127.0.0.1:$TALDAVEL_PORT (default 16311) with a new
# self-signed certificate for localhost, trusted for Mono with cert-sync --user. Each certificate
# gets its own subject, so that cert-sync replaces the one of an earlier start.
set -e
DIR=$(cd "$(dirname "$0")" && pwd)
PORT=${TALDAVEL_PORT:-16311}
CERTS=/tmp/taldavel-server
mkdir -p $CERTS
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/O=TALDAVEL stand-in $(date +%s%N)/CN=localhost" \
    -addext subjectAltName=DNS:localhost -keyout $CERTS/key.pem -out $CERTS/cert.pem 2>/dev/null
cert-sync --user $CERTS/cert.pem > /dev/null
exec python3 "$DIR/server.py" $PORT "$DIR/users.txt" $CERTS/cert.pem $CERTS/key.pem
