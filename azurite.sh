#!/usr/bin/env bash
# Starts the Azurite storage emulator (Blobs 10000, Queues 10001, Tables 10002) on 127.0.0.1,
# in memory, unless it already answers; installs it from npm into .azurite/ the first time.
# Sourced by run-tests.sh and start.sh; AZURITE_PID is set when this script started it.
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export SOLRABEX_STORAGE="${SOLRABEX_STORAGE:-UseDevelopmentStorage=true}"
if ! (exec 3<>/dev/tcp/127.0.0.1/10002) 2>/dev/null; then
  [ -x "$here/.azurite/node_modules/.bin/azurite" ] ||
    npm install --silent --no-save --no-audit --no-fund --prefix "$here/.azurite" azurite@3.37.0 >&2
  "$here/.azurite/node_modules/.bin/azurite" --silent --inMemoryPersistence --skipApiVersionCheck \
    --blobHost 127.0.0.1 --queueHost 127.0.0.1 --tableHost 127.0.0.1 >/dev/null 2>&1 &
  AZURITE_PID=$!
  for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/10002) 2>/dev/null && break; sleep 0.5; done
fi

# Stops Azurite when this script started it; its first SIGTERM only begins a graceful close.
stop_azurite() {
  [ -n "${AZURITE_PID:-}" ] || return 0
  kill "$AZURITE_PID" 2>/dev/null
  for _ in $(seq 10); do kill -0 "$AZURITE_PID" 2>/dev/null || return 0; sleep 0.5; done
  kill -9 "$AZURITE_PID" 2>/dev/null
}
