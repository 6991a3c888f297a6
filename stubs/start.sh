#!/usr/bin/env bash
# Starts the add-in the way a user would: builds, starts the Domino stand-in on a loopback port,
# runs the Outlook stand-in with the sample profile, and stops the server when Outlook quits.
# Usage: stubs/start.sh [PORT]   (run it under `xvfb-run -a` where there is no desktop)
set -euo pipefail
cd "$(dirname "$0")/.."
PORT=${1:-8300}
export MONO_IOMAP=all

dotnet build -nologo -v q stubs/OutlookHost/OutlookHost.csproj
dotnet build -nologo -v q stubs/DominoServer/DominoServer.csproj

# The server runs until its input ends; this script holds that input open.
fifo=$(mktemp -u)
mkfifo "$fifo"
mono stubs/DominoServer/bin/Debug/net48/DominoServer.exe "$PORT" < "$fifo" &
server=$!
exec 3>"$fifo"
trap 'exec 3>&-; rm -f "$fifo"; wait $server' EXIT
until (exec 4<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do
    sleep 0.2
done

mono stubs/OutlookHost/bin/Debug/net48/OutlookHost.exe "127.0.0.1:$PORT"
