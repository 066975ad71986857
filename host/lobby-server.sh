#!/bin/sh
# The game-and-lobby server that the matchmaking server starts (ServerSettings lobbyServer/linuxExec): the host's
# lobby-server program beside this launcher, with the arguments given.
exec "${DOTNET_HOST_PATH:-dotnet}" "$(dirname "$0")/host.dll" lobby-server "$@"
