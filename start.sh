#!/usr/bin/env bash
# The start: builds the game, starts the server stand-in (stubs/Server) on 127.0.0.1 and the
# Player together, and points the game's server URLs at it (SOLITAIRE_SERVER). The Player reads
# typed commands from the file named as the first argument, else from standard input.
# SOLITAIRE_PORT (default 8931) and SOLITAIRE_DATA (default ./server-data) set the server's port
# and folder; OFFLINE=1 starts the Player alone, with every server URL failing as offline.
set -e
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/Player/Player.csproj" -v q -nologo >&2
unset SOLITAIRE_SERVER
if [ "${OFFLINE:-0}" != 1 ]; then
  dotnet build "$root/stubs/Server/Server.csproj" -v q -nologo >&2
  port=${SOLITAIRE_PORT:-8931}
  log=$(mktemp)
  dotnet "$root/stubs/Server/bin/Debug/net10.0/SolitaireServer.dll" --port "$port" --data "${SOLITAIRE_DATA:-server-data}" >"$log" 2>&1 &
  server=$!
  trap 'kill $server 2>/dev/null; echo "server stand-in log: $log" >&2' EXIT
  for _ in $(seq 50); do grep -q "listening" "$log" && break; sleep 0.1; done
  grep -q "listening" "$log" || { cat "$log" >&2; exit 1; }
  export SOLITAIRE_SERVER="http://127.0.0.1:$port"
fi
dotnet "$root/Player/bin/Debug/net10.0/Player.dll" "$@"
