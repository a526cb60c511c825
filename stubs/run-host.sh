#!/usr/bin/env bash
# Start command: the module in the example host, as the Brilerel shell loads it, with the AWiC stand-in.
# StartStopAwic and the two proxies find the install folder by Windows rules: MainModule.FileName up to its last '\'.
# Under Mono that is the runtime's own path, so this lays out an emulated install under stubs/Host/bin/install:
# a folder Brilerel (host, module, stand-in library, ihvs/AWiCDiag.exe and AWiC/AWiCMgr.exe with the sample device
# file, and a copy of the runtime at Brilerel/mono) and, beside it, a second copy of the runtime in a file named
# 'Brilerel\mono'. The host runs with that copy, so the install folder is 'Brilerel'; when Mono starts
# '...Brilerel\ihvs\AWiCDiag.exe' it turns each '\' into '/' and launches it with the runtime at Brilerel/mono; that
# helper's application base is then the folder above Brilerel, so its library is copied there too.
# Usage: stubs/run-host.sh [ssid [signal-quality [ip-address]]]
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build -nologo -v q stubs/Host/Host.csproj >/dev/null
dotnet build -nologo -v q stubs/AWiC/AWiC.csproj >/dev/null

install=stubs/Host/bin/install
rm -rf "$install"
mkdir -p "$install/Brilerel/ihvs" "$install/Brilerel/AWiC"
cp stubs/Host/bin/Debug/net48/*.exe stubs/Host/bin/Debug/net48/*.dll "$install/Brilerel/"
for helper in ihvs/AWiCDiag AWiC/AWiCMgr; do
    cp stubs/AWiC/bin/Debug/net48/AWiC.exe "$install/Brilerel/$helper.exe"
    cp stubs/AWiC/bin/Debug/net48/StandIns.dll stubs/AWiC/awic-device.xml "$install/Brilerel/$(dirname "$helper")/"
done
cp stubs/AWiC/bin/Debug/net48/StandIns.dll "$install/"
cp -L "$(command -v mono)" "$install/Brilerel/mono"
cp -L "$(command -v mono)" "$install/Brilerel\\mono"

cd "$install"
"./Brilerel\\mono" Brilerel/BrilerelHost.exe "$@"
