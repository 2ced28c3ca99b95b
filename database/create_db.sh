#!/bin/bash
# Cree une base OCS neuve (UTF8) par le serveur Firebird local et y joue schema.sql.
# Usage : create_db.sh [chemin]   (defaut /var/lib/firebird/3.0/data/ocs.fdb)
# Une base existante a ce chemin est supprimee d'abord.
set -u

DB_PATH=${1:-/var/lib/firebird/3.0/data/ocs.fdb}
SERVER=127.0.0.1/3050
FB_USER=SYSDBA
FB_PASS=masterkey
SCHEMA="$(cd "$(dirname "$0")" && pwd)/schema.sql"

die() { echo "create_db: ERREUR: $*" >&2; exit 1; }

command -v isql-fb >/dev/null || die "isql-fb introuvable"
[ -f "$SCHEMA" ] || die "$SCHEMA introuvable"
case "$DB_PATH" in /*) ;; *) DB_PATH="$(pwd)/$DB_PATH" ;; esac

# Le fichier est cree par le serveur (utilisateur firebird) : le dossier doit lui etre accessible
DB_DIR=$(dirname "$DB_PATH")
if [ ! -d "$DB_DIR" ]; then
    mkdir -p "$DB_DIR" || die "creation du dossier $DB_DIR impossible"
    chown firebird:firebird "$DB_DIR" 2>/dev/null || true
fi

if [ -e "$DB_PATH" ]; then
    # suppression par le serveur (ferme aussi son cache), sinon suppression du fichier ;
    # les connexions encore ouvertes sur cette base sont coupées d'abord (arrêt mono-utilisateur forcé)
    gfix -shut single -force 0 -user "$FB_USER" -password "$FB_PASS" "$SERVER:$DB_PATH" >/dev/null 2>&1
    echo "drop database;" | isql-fb -q -user "$FB_USER" -password "$FB_PASS" "$SERVER:$DB_PATH" >/dev/null 2>&1
    rm -f "$DB_PATH" || die "suppression de $DB_PATH impossible"
fi

out=$(echo "create database '$SERVER:$DB_PATH' user '$FB_USER' password '$FB_PASS' page_size 8192 default character set UTF8;" \
      | isql-fb -q -bail 2>&1)
rc=$?
if [ $rc -ne 0 ] || [ ! -e "$DB_PATH" ] || echo "$out" | grep -qE 'Statement failed|SQLCODE|SQLSTATE'; then
    echo "$out" >&2
    die "creation de la base $DB_PATH impossible"
fi

out=$(isql-fb -q -bail -user "$FB_USER" -password "$FB_PASS" -i "$SCHEMA" "$SERVER:$DB_PATH" 2>&1)
rc=$?
if [ $rc -ne 0 ] || echo "$out" | grep -qE 'Statement failed|SQLCODE|SQLSTATE'; then
    echo "$out" >&2
    die "erreur SQL dans $SCHEMA (base $DB_PATH)"
fi
[ -n "$out" ] && echo "$out"

echo "create_db: base $DB_PATH creee (UTF8, $SERVER, $FB_USER) avec $(basename "$SCHEMA")"
