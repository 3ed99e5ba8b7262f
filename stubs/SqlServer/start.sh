#!/usr/bin/env bash
# Starts the SQL Server Express stand-in for localhost\sqlexpress, with the throwaway Kerberos
# realm its Windows sign-in needs, unless they already run. Given a command, it then runs that
# command with the stand-in's environment (KRB5_CONFIG, KRB5CCNAME, MONO_IOMAP=all), for example:
#   bash stubs/SqlServer/start.sh mono ExPressoDBAdmin/bin/Debug/net48/ExPressoDBAdmin.exe
# Settings (environment):
#   SQLSERVER_STATE     folder of the stand-in's state (default .stand-ins/sqlserver at the root)
#   SQLSERVER_DATA      data folder: seed.txt, catalog.txt, one SQLite file per database
#                       (default $SQLSERVER_STATE/data)
#   SQLSERVER_PORT      TCP port of the instance, which SSRP on UDP 1434 hands out (default 14330)
#   SQLSERVER_KDC_PORT  port of the Kerberos KDC (default 18888)
set -euo pipefail
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export SQLSERVER_STANDIN=$here
export SQLSERVER_STATE=${SQLSERVER_STATE:-$(cd "$here/../.." && pwd)/.stand-ins/sqlserver}
export SQLSERVER_DATA=${SQLSERVER_DATA:-$SQLSERVER_STATE/data}
export SQLSERVER_PORT=${SQLSERVER_PORT:-14330}
kdc_port=${SQLSERVER_KDC_PORT:-18888}
krb=$SQLSERVER_STATE/krb5
export KRB5_CONFIG=$krb/krb5.conf
export KRB5_KDC_PROFILE=$krb/kdc.conf
export KRB5CCNAME=FILE:$krb/ccache
realm=BACKEND.TEST
user=$(id -un)
mkdir -p "$krb" "$SQLSERVER_DATA"

running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

# Kerberos: a realm of its own in $krb, with the current user and the instance's service principal.
if [ ! -f "$krb/principal" ]; then
  cat > "$KRB5_CONFIG" <<CONF
[libdefaults]
  default_realm = $realm
  dns_lookup_realm = false
  dns_lookup_kdc = false
  dns_canonicalize_hostname = false
  rdns = false
[realms]
  $realm = {
    kdc = 127.0.0.1:$kdc_port
  }
[domain_realm]
  localhost = $realm
CONF
  cat > "$KRB5_KDC_PROFILE" <<CONF
[kdcdefaults]
  kdc_ports = $kdc_port
  kdc_tcp_ports = $kdc_port
[realms]
  $realm = {
    database_name = $krb/principal
    key_stash_file = $krb/stash
    acl_file = $krb/kadm5.acl
    kdc_ports = $kdc_port
    kdc_tcp_ports = $kdc_port
  }
[logging]
  kdc = FILE:$krb/kdc.log
CONF
  : > "$krb/kadm5.acl"
  kdb5_util create -s -r "$realm" -P "$(od -An -N16 -tx1 /dev/urandom | tr -d ' \n')" >/dev/null
  kadmin.local -q "addprinc -randkey $user" >/dev/null 2>&1
  kadmin.local -q "addprinc -randkey MSSQLSvc/localhost:sqlexpress" >/dev/null 2>&1
  kadmin.local -q "ktadd -k $krb/user.keytab $user" >/dev/null 2>&1
fi
if ! running "$krb/kdc.pid"; then
  krb5kdc -P "$krb/kdc.pid"
fi
kinit -k -t "$krb/user.keytab" "$user"

# The SQL Server stand-in itself.
exe=$here/bin/Debug/net48/SqlServer.exe
[ -f "$exe" ] || dotnet build "$here/SqlServer.csproj" -v q >/dev/null
if ! running "$SQLSERVER_STATE/server.pid"; then
  (cd "$here/../.." && exec nohup mono "$exe" >> "$SQLSERVER_STATE/server.log" 2>&1 < /dev/null) &
  echo $! > "$SQLSERVER_STATE/server.pid"
  for _ in $(seq 100); do
    (exec 3<>/dev/tcp/127.0.0.1/"$SQLSERVER_PORT") 2>/dev/null && break
    running "$SQLSERVER_STATE/server.pid" || { cat "$SQLSERVER_STATE/server.log" >&2; exit 1; }
    sleep 0.2
  done
fi

if [ $# -gt 0 ]; then
  export MONO_IOMAP=all
  exec "$@"
fi
