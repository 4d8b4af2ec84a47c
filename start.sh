#!/usr/bin/env bash
# Starts the app through the host stand-in and prints its main screen as text; starts Azurite
# when it does not run yet.
set -u
cd "$(dirname "$0")"
source ./azurite.sh
dotnet build examples/Host -nologo -v q "-clp:ErrorsOnly;NoSummary" >&2 &&
  dotnet run --no-build --project examples/Host "$@"
rc=$?
stop_azurite
exit $rc
