#!/usr/bin/env bash
# Starts the weather service stand-in with its sample data (its request log in example/server.log), then the host example pointed at it.
set -e
cd "$(dirname "$0")/.."
dotnet build Weather.sln -v q -nologo
dotnet stubs/WeatherServer/bin/Debug/net10.0/WeatherServer.dll 5080 > example/server.log &
server=$!
trap 'kill $server' EXIT
sleep 1
WEATHER_SERVER=http://127.0.0.1:5080/ RAINVIEWER_SERVER=http://127.0.0.1:5080/ dotnet example/bin/Debug/net10.0/Example.dll "$@"
