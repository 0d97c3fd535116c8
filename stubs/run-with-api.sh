#!/usr/bin/env bash
# Starts the stand-in for ActiveCampaign's API (ActiveCampaignApi/) on https://127.0.0.1:443 with a new self-signed
# certificate for localhost, runs the command given to it with that certificate trusted, then stops the stand-in.
# Usage: bash stubs/run-with-api.sh COMMAND [ARGUMENT ...]
set -u
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d)
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null || exit 1
dotnet build "$here/ActiveCampaignApi" -o "$dir/api" >/dev/null || { echo "The API stand-in did not build" >&2; exit 1; }
dotnet "$dir/api/ActiveCampaignApi.dll" --urls https://127.0.0.1:443 --Contacts "$here/ActiveCampaignApi/contacts.json" \
    --ApiKey stand-in-api-key --Kestrel:Certificates:Default:Path "$dir/cert.pem" \
    --Kestrel:Certificates:Default:KeyPath "$dir/key.pem" >"$dir/api.log" 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null; rm -rf "$dir"' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; do
    kill -0 $pid 2>/dev/null || { cat "$dir/api.log" >&2; echo "The API stand-in did not start" >&2; exit 1; }
    sleep 0.5
done
SSL_CERT_FILE="$dir/cert.pem" "$@"
