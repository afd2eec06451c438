#!/bin/bash
# Builds the program and its tests, runs every test under Xvfb (when no DISPLAY is set) and
# prints one line "N passed, N failed" from the runner's XML result.
cd "$(dirname "$0")/.." || exit 1
dotnet build tests/SPUG.Tests -c Release -nologo -v q -clp:NoSummary || exit 1
if [ -z "$DISPLAY" ]; then
	Xvfb :97 -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 & XPID=$!
	export DISPLAY=:97; sleep 2
fi
PKGS=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')
RESULT=$(mktemp --suffix=.xml)
MONO_IOMAP=all mono "$PKGS/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
	tests/SPUG.Tests/bin/Release/net48/SPUG.Tests.dll -parallel none -noshadow -xml "$RESULT"
[ -n "$XPID" ] && kill $XPID
passed=$(grep -o 'passed="[0-9]*"' "$RESULT" | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' "$RESULT" | head -1 | grep -o '[0-9]*')
total=$(grep -o 'total="[0-9]*"' "$RESULT" | head -1 | grep -o '[0-9]*')
rm -f "$RESULT"
[ -z "$passed" ] && { echo "no test summary"; exit 1; }
[ -n "$total" ] && [ "$total" -gt 0 ] && [ $((passed + failed)) -lt "$total" ] && failed=$((total - passed))
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
