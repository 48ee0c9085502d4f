#!/usr/bin/env bash
# Starts the stand-ins on 127.0.0.1 (moto's S3 server, the credentials service), creates the bucket
# that the tests and the example use, runs the command it is given with the settings that point the
# library at them, stops what it started and exits with that command's status.
set -u
cd "$(dirname "$0")/.."
python3 -c 'import sys; sys.path.append("/usr/lib/python3/dist-packages"); import flask_cors' 2>/dev/null ||
  { apt-get update -qq && apt-get install -y -qq python3-flask-cors >/dev/null; } || exit 1
dotnet build stubs/Credenciales -v q -nologo >/dev/null || exit 1

export AWS_ENDPOINT_URL_S3=http://127.0.0.1:45731 URL_CREDENCIALES=http://127.0.0.1:45732/credenciales/
export XDG_CONFIG_HOME=$(mktemp -d)
python3 stubs/s3server.py -H 127.0.0.1 -p 45731 >/dev/null 2>&1 & s3=$!
dotnet stubs/Credenciales/bin/Debug/net10.0/Credenciales.dll --urls http://127.0.0.1:45732 --contentRoot "$PWD/stubs/Credenciales" >/dev/null & credenciales=$!
trap 'kill $s3 $credenciales 2>/dev/null; rm -rf "$XDG_CONFIG_HOME"' EXIT

for i in $(seq 60); do
  curl -s -o /dev/null $AWS_ENDPOINT_URL_S3 && curl -s -o /dev/null $URL_CREDENCIALES && break
  sleep 0.5
done
curl -sf -X PUT $AWS_ENDPOINT_URL_S3/gartalix-pruebas >/dev/null || exit 1

"$@"
