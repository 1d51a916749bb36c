# Stand-in for the Access database engine (Jet/OleDb, which does not run under Mono): makes an .mdb file that is an SQLite database with the project's schema. PWDBObject opens such files as SQLite and speaks the Access SQL dialect to them (#date# literals, STRCOMP, DATEVALUE, DATEADD, DATEDIFF, NOW).
# Usage: bash stubs/AccessMdb/make-mdb.sh FILE.mdb [SCHEMA.sql]   (needs the sqlite3 command)
set -euo pipefail
schema="${2:-$(dirname "$0")/../../Valnelix/Dal/DB/schema.sql}"
rm -f "$1"
sqlite3 "$1" < "$schema"
