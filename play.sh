#!/usr/bin/env bash
# Starts the server stand-in in the background, waits for it, then runs the player with GAME_SERVER
# pointing at it; typed commands (or a piped script) go to the player. The server stops on exit.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1

port="${GAME_PORT:-}"
if [ -z "$port" ]; then
  port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])' 2>/dev/null || echo 5080)
fi
export GAME_DATA="${GAME_DATA:-${XDG_STATE_HOME:-$HOME/.local/state}/game-player}"
log="${TMPDIR:-/tmp}/game-server-$port.log"

dotnet build stubs/Server/Server.csproj -v q -nologo >"$log.build" 2>&1 || { cat "$log.build"; exit 1; }
dotnet build Game.csproj -v q -nologo >>"$log.build" 2>&1 || { cat "$log.build"; exit 1; }

setsid dotnet run --no-build --project stubs/Server/Server.csproj -- "$port" </dev/null >"$log" 2>&1 &
server=$!
stop_server() { kill -- -"$server" 2>/dev/null || kill "$server" 2>/dev/null || true; }
trap stop_server EXIT
trap 'exit 130' INT TERM HUP

for _ in $(seq 1 300); do
  if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then break; fi
  if ! kill -0 "$server" 2>/dev/null; then echo "server stand-in did not start:"; cat "$log"; exit 1; fi
  sleep 0.2
done

GAME_SERVER="http://127.0.0.1:$port" dotnet run --no-build --project Game.csproj
