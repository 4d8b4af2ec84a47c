#!/usr/bin/env bash
# Builds SolraBex.sln and runs its tests against Azurite, which it starts when needed.
set -u
cd "$(dirname "$0")"
source ./azurite.sh
dotnet test SolraBex.sln "$@"
rc=$?
[ -n "${AZURITE_PID:-}" ] && kill "$AZURITE_PID" 2>/dev/null
exit $rc
