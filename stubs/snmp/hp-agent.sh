#!/bin/sh
# Stand-in for the HP Insight SNMP agent: a "pass" script for Debian's snmpd that answers GET (-g)
# and GETNEXT (-n) under .1.3.6.1.4.1.232 (the Compaq MIB) from a data file of lines
# "OID TYPE VALUE" (TYPE as snmpd's pass protocol names it: integer, string, octet, gauge, ...).
# snmpd.conf: pass .1.3.6.1.4.1.232 /bin/sh <this script> <data file>
data="$1" mode="$2" oid="$3"
awk -v mode="$mode" -v oid="$oid" '
function cmp(a, b,    x, y, n, m, i) {
    n = split(a, x, "."); m = split(b, y, ".")
    for (i = 2; i <= n && i <= m; i++) if (x[i] + 0 != y[i] + 0) return (x[i] + 0 < y[i] + 0) ? -1 : 1
    return (n < m) ? -1 : (n > m) ? 1 : 0
}
NF >= 2 {
    value = $0; sub(/^[^ ]+ +[^ ]+ ?/, "", value)
    if (mode == "-g" && cmp($1, oid) == 0) { found = $1; type = $2; val = value }
    if (mode == "-n" && cmp($1, oid) > 0 && (found == "" || cmp($1, found) < 0)) { found = $1; type = $2; val = value }
}
END { if (found != "") { print found; print type; print val } }
' "$data"
