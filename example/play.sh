#!/usr/bin/env bash
# Starts the game: builds it and the back end stand-in, serves the back end while the game runs,
# and hands the game the commands typed (or those of a script file given first).
# Usage: example/play.sh [commands-file] [--seed <n>] [--remote <file>]
set -euo pipefail
cd "$(dirname "$0")/.."

for project in example/Example.csproj stubs/Server/Server.csproj; do
    if ! log=$(dotnet build "$project" -nologo -v q 2>&1); then
        echo "$log" >&2
        exit 1
    fi
done

input=/dev/stdin
if [ $# -gt 0 ] && [ -f "$1" ]; then
    input=$1
    shift
fi

# The back end reads its standard input until it ends: this script holds it open on fd 3,
# so the back end stops when the game has ended (or this script is stopped).
server_log=$(mktemp)
exec 3> >(exec dotnet stubs/Server/bin/Debug/net10.0/Server.dll >"$server_log" 2>&1)
server=$!
for _ in $(seq 100); do
    grep -q "listening" "$server_log" && break
    if ! kill -0 "$server" 2>/dev/null; then cat "$server_log" >&2; exit 1; fi
    sleep 0.1
done
head -n 1 "$server_log" >&2

status=0
dotnet example/bin/Debug/net10.0/Example.dll "$@" <"$input" || status=$?
exec 3>&-
wait "$server" 2>/dev/null || true
rm -f "$server_log"
exit $status
