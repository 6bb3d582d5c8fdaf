#!/bin/bash
# Gets PostgreSQL ready for both programs (run as root, re-runnable): installs Debian's postgresql when missing,
# lets loopback connections in without a password, starts the cluster, creates the databases and loads their schema.
set -e
cd "$(dirname "$0")"
if ! command -v pg_lsclusters >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
read -r ver cluster _ < <(pg_lsclusters -h | head -n 1)
hba=/etc/postgresql/$ver/$cluster/pg_hba.conf
grep -q '^host all all 127.0.0.1/32 trust' "$hba" || sed -i '1i host all all 127.0.0.1/32 trust\nhost all all ::1/128 trust' "$hba"
if pg_ctlcluster "$ver" "$cluster" status >/dev/null; then pg_ctlcluster "$ver" "$cluster" reload; else pg_ctlcluster "$ver" "$cluster" start; fi
until pg_isready -q -h localhost; do sleep 1; done
for pair in 01pr1:001_0101pr1 ixsanor:002_IxsaNor; do
    db=${pair%%:*}
    psql -h localhost -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'" | grep -q 1 || createdb -h localhost -U postgres "$db"
    PGOPTIONS="-c client_min_messages=warning" psql -h localhost -U postgres -d "$db" -q -v ON_ERROR_STOP=1 -f "${pair#*:}/src/Data/schema.sql"
done
