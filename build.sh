#!/usr/bin/env bash
# Installs what the build needs (Debian), builds the native stand-ins and the projects, and then:
#   ./build.sh          build only
#   ./build.sh test     build and run the tests under Mono
#   ./build.sh start [SECONDS]   build, start the game server stand-in (log in build/server.log)
#                                and the app (examples/Player), for SECONDS or until Ctrl-C
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v gcc >/dev/null || need+=(gcc)
[ -e /usr/include/zlib.h ] || need+=(zlib1g-dev)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}"
fi
mkdir -p build/native
gcc -shared -fPIC -O2 -o build/native/libJDCZlibForUnity.so stubs/native/JDCZlibForUnity.c -lz
gcc -shared -fPIC -O2 -o build/native/libjdScoring.so stubs/native/jdScoring.c -lm
export LD_LIBRARY_PATH="$PWD/build/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
dotnet build stubs/GameServer/GameServer.csproj -c Release -o build/server -nologo -v q
dotnet build tests/Tests.csproj -c Release -o build/bin -nologo -v q
case "${1:-}" in
  test)
    export WELSARIX_DATA_PATH="$(mktemp -d)"
    runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
    status=0
    mono "$runner" build/bin/Tests.dll -noappdomain -parallel none -xml build/results.xml || status=$?
    python3 -c 'import sys,xml.etree.ElementTree as E; a=E.parse(sys.argv[1]).getroot().find("assembly").attrib; print("%s passed, %s failed, %s skipped" % (a["passed"], int(a["failed"]) + int(a["errors"]), a["skipped"]))' build/results.xml
    exit $status
    ;;
  start)
    # The game server stand-in on loopback, and the settings that point the app at it.
    export GAMESERVER_PORT="${GAMESERVER_PORT:-5001}" GAMESERVER_HTTP_PORT="${GAMESERVER_HTTP_PORT:-5002}"
    export WELSARIX_DATA_PATH="${WELSARIX_DATA_PATH:-$PWD/data}"
    export WELSARIX_GAME_SERVER="${WELSARIX_GAME_SERVER:-127.0.0.1:$GAMESERVER_PORT}"
    export WELSARIX_GEO_URL="${WELSARIX_GEO_URL:-http://127.0.0.1:$GAMESERVER_HTTP_PORT/geo}"
    export WELSARIX_SECOND_SCREEN_URL="${WELSARIX_SECOND_SCREEN_URL:-http://127.0.0.1:$GAMESERVER_HTTP_PORT/tablet/?minimalUI}"
    # The server reads the screen's lines (kick, close) from the fifo build/screen, opened read-write
    # so that it neither waits for a writer nor ends with one: echo kick > build/screen.
    rm -f build/screen && mkfifo build/screen
    GAMESERVER_STATE="${GAMESERVER_STATE:-$PWD/build/server-state.json}" \
      mono build/server/GameServer.exe <> build/screen > build/server.log 2>&1 &
    server=$!
    trap 'kill $server 2>/dev/null' EXIT
    sleep 1
    cd build/bin
    mono Player.exe "${@:2}"
    ;;
esac
