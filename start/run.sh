#!/usr/bin/env bash
# The start: builds the launcher, makes the sample site when it is missing, starts the stub server
# on 127.0.0.1:8080 (the address in config.json) and runs the launcher from a folder of its own,
# run/, where it installs the game, as ./Launcher, the stand-in player that hosts Mono. Remove run/
# to start over as a new user. Type the console's commands (screen, click NAME, enter|exit|down|up
# NAME, quit) on standard input.
set -e
cd "$(dirname "$0")/.."
dotnet build -nologo -v q Launcher.slnx >/dev/null
[ -d site ] || python3 stubs/Server/makesite.py site build/game/lanvevia.exe
if [ ! -d run ]; then
    mkdir run
    cp -r build/Launcher build/Launcher.exe build/*.dll build/*.so build/Launcher_Data run/
fi
python3 stubs/Server/server.py --root site --port 8080 ${RATE:+--rate $RATE} &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/8080) 2>/dev/null; do sleep 0.2; done
# The pipe to cat stays open until the launcher, and one it restarts in its place, have ended.
cd run && ./Launcher | cat
