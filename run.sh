#!/usr/bin/env bash
# Builds the page and serves it on http://localhost:8080/Page.aspx with the stand-in of
# Experian's services; "./run.sh test" runs the tests against it instead.
set -eu
cd "$(dirname "$0")"
dotnet build src
mkdir -p tmp
pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
trap 'exit 130' INT TERM
python3 stubs/experian.py 8081 & pids+=($!)
fastcgi-mono-server4 /applications=/:src/ /socket=tcp:127.0.0.1:9001 & pids+=($!)
nginx -p "$PWD" -c nginx.conf -e stderr & pids+=($!)
for i in $(seq 60); do
  curl -sf -o /dev/null http://localhost:8080/Page.aspx && break
  [ "$i" = 60 ] && { echo "the page did not answer" >&2; exit 1; }
  sleep 1
done
if [ "${1:-}" = test ]; then
  dotnet test tests/ExperianIntegration.Tests
else
  echo "Serving http://localhost:8080/Page.aspx until Ctrl-C"
  wait
fi
