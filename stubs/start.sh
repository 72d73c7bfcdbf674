#!/usr/bin/env bash
# Builds the program and starts it under Mono in a run folder (default: run/ at the repository
# root) that gets fresh copies of the stand-ins' sample state, with the event logs OutLog and
# PowerBiosServerLog registered there as the installer would register them.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$(mkdir -p "${1:-$root/run}" && cd "${1:-$root/run}" && pwd)
dotnet build "$root/src/ConsoleCPUOC_Background/ConsoleCPUOC_Background.csproj" -v q -nologo
rm -rf "$run/eventlog"
cp -f "$root"/stubs/sample/* "$run"/
export MONO_EVENTLOG_TYPE="local:$run/eventlog"
csharp -e 'System.Diagnostics.EventLog.CreateEventSource("PowerBIOSServer_Out", "OutLog"); System.Diagnostics.EventLog.CreateEventSource("PowerBiosServerSource", "PowerBiosServerLog");'
cd "$run"
echo "Run folder: $run (MONO_EVENTLOG_TYPE=$MONO_EVENTLOG_TYPE)"
exec mono "$root/src/ConsoleCPUOC_Background/bin/Debug/net48/ConsoleCPUOC_Background.exe"
