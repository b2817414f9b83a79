#!/bin/bash
# Start command: builds the wizard, lays a driver package out with the built exe and the stand-ins
# in its 64-bit folder, and runs it under Mono against the simulated machine.
# Usage: stubs/start.sh MODEL|DIR [--fresh]
#   MODEL  a sample package in stubs/packages (Kiaro50, Kiaro200, QL111, Kiaro, VivoTouch, 4100Xe, 8100Xe)
#   DIR    any package folder (shared\, 32-bit\, 64-bit\)
#   --fresh  lays the package out again, dropping changes made to the laid-out copy
set -e
repo=$(cd "$(dirname "$0")/.." && pwd)

if [ -n "$1" ] && [ -d "$repo/stubs/packages/$1" ]; then
    src=$repo/stubs/packages/$1
elif [ -d "$1" ]; then
    src=$(cd "$1" && pwd)
else
    echo "usage: stubs/start.sh MODEL|DIR [--fresh]" >&2
    exit 1
fi

# (a) Build.
dotnet build "$repo/src/DriverInstallWizard" -nologo -v q
out=$repo/src/DriverInstallWizard/bin/Debug/net48

# (b) The simulated machine persists between runs; a missing one starts as a copy of stubs/machine.
export DRIVERWIZARD_MACHINE=${DRIVERWIZARD_MACHINE:-$HOME/.driverwizard/machine}
if [ ! -d "$DRIVERWIZARD_MACHINE" ]; then
    mkdir -p "$(dirname "$DRIVERWIZARD_MACHINE")"
    cp -r "$repo/stubs/machine" "$DRIVERWIZARD_MACHINE"
fi

# (c) The package is copied once (or again with --fresh), so files deleted from the copy stay
# deleted; its empty placeholder setups become copies of the setup stand-in.
pkg=$HOME/.driverwizard/packages/$(basename "$src")
if [ "$2" = "--fresh" ]; then
    rm -rf "$pkg"
fi
if [ ! -d "$pkg" ]; then
    mkdir -p "$(dirname "$pkg")"
    cp -r "$src" "$pkg"
    find "$pkg" -name '*.exe' -empty -exec cp "$out/setup.exe" {} \;
fi

# The built exe and everything beside it go into the 64-bit folder on every start. The maker's
# native DLLs are dllmapped to libhoststubs.so, so a one-line file stands in for each of them.
mkdir -p "$pkg/64-bit"
cp -r "$out"/. "$pkg/64-bit/"
for f in DIFxAPI64.dll DIFxAPI32.dll cftnwif_ql.dll; do
    echo "stand-in: dllmapped to libhoststubs.so" > "$pkg/64-bit/$f"
done

# (d) Run from the 64-bit folder; rundll32 is found there first on the PATH.
cd "$pkg/64-bit"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH=$DRIVERWIZARD_MACHINE/registry
export PATH=$PWD:$PATH
if [ -n "$DISPLAY" ]; then
    exec mono DriverInstallWizard.exe
else
    exec xvfb-run -a mono DriverInstallWizard.exe
fi
