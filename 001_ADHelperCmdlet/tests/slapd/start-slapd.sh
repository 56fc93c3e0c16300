#!/usr/bin/env bash
# Starts a throwaway slapd on ldap://127.0.0.1:3890 with the test user, unless one already answers.
set -euo pipefail
cd "$(dirname "$0")"
url=ldap://127.0.0.1:3890
answers() { ldapwhoami -x -H "$url" -D cn=alice,dc=example,dc=org -w alice-secret >/dev/null 2>&1; }
answers && exit 0
rm -rf /tmp/adhelper-slapd && mkdir -p /tmp/adhelper-slapd
slapadd -f slapd.conf -l users.ldif
/usr/sbin/slapd -f "$PWD/slapd.conf" -h "$url/" </dev/null >/dev/null 2>&1
for _ in $(seq 50); do answers && exit 0; sleep 0.2; done
echo "slapd did not answer on $url" >&2
exit 1
