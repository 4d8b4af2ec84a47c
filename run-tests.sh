#!/usr/bin/env bash
# Builds SolraBex.sln and runs its tests against Azurite, which it starts when needed.
set -u
cd "$(dirname "$0")"
source ./azurite.sh
dotnet test SolraBex.sln "$@"
rc=$?
stop_azurite
exit $rc
