#!/usr/bin/env bash
# Builds everything, then runs each test in a process of its own: every test is a fresh start of the game,
# as the game's static state lives for one run of the program.
set -u
cd "$(dirname "$0")/.."
dotnet build BelnoRix.slnx -nologo -v q -clp:NoSummary || exit 1
tests=$(dotnet test tests/Tests.csproj --no-build --list-tests -nologo | sed -n 's/^    //p')
log=$(mktemp)
trap 'rm -f "$log"' EXIT
passed=0; failed=0
for t in $tests; do
	if dotnet test tests/Tests.csproj --no-build -nologo --filter "FullyQualifiedName=$t" > "$log" 2>&1; then
		passed=$((passed + 1)); echo "passed $t"
	else
		failed=$((failed + 1)); echo "FAILED $t"; grep -A20 "Error Message" "$log" | head -30
	fi
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
