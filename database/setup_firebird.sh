#!/bin/bash
# Configure le serveur Firebird 3 (paquet Debian firebird3.0-server) pour OCS :
#  - RelaxedAliasChecking = 1 (requetes qui qualifient par le nom de table apres un alias)
#  - ecoute sur 127.0.0.1:3050
#  - mot de passe SYSDBA = masterkey
# Idempotent. A lancer en root.
set -u

FB_CONF=/etc/firebird/3.0/firebird.conf
FB_PWFILE=/etc/firebird/3.0/SYSDBA.password
FB_SECDB=/var/lib/firebird/3.0/system/security3.fdb
FB_SERVICE=firebird3.0
NEW_PASS=masterkey
HOST=127.0.0.1
PORT=3050

die() { echo "setup_firebird: ERREUR: $*" >&2; exit 1; }

[ "$(id -u)" -eq 0 ] || die "a lancer en root"
[ -f "$FB_CONF" ] || die "$FB_CONF introuvable (firebird3.0-server installe ?)"
command -v isql-fb >/dev/null || die "isql-fb introuvable"
command -v fbsvcmgr >/dev/null || die "fbsvcmgr introuvable"

# Positionne "cle = valeur" dans firebird.conf (remplace la ligne active, sinon ajoute)
set_conf() {
    local key=$1 value=$2
    if grep -qE "^[[:space:]]*${key}[[:space:]]*=" "$FB_CONF"; then
        sed -i -E "s|^[[:space:]]*${key}[[:space:]]*=.*$|${key} = ${value}|" "$FB_CONF"
    else
        printf '%s = %s\n' "$key" "$value" >> "$FB_CONF"
    fi
}

conf_before=$(md5sum "$FB_CONF")
set_conf RelaxedAliasChecking 1
set_conf RemoteBindAddress "$HOST"
set_conf RemoteServicePort "$PORT"
conf_after=$(md5sum "$FB_CONF")

wait_port() {
    local i
    for i in $(seq 1 30); do
        if (exec 3<>"/dev/tcp/$HOST/$PORT") 2>/dev/null; then return 0; fi
        sleep 1
    done
    return 1
}

server_running() { pidof /usr/sbin/fbguard >/dev/null 2>&1 || pidof /usr/sbin/firebird >/dev/null 2>&1; }

if server_running && [ "$conf_before" != "$conf_after" ]; then
    service "$FB_SERVICE" restart || die "redemarrage du service $FB_SERVICE impossible"
elif ! server_running; then
    service "$FB_SERVICE" start || die "demarrage du service $FB_SERVICE impossible"
fi
wait_port || die "le serveur ne repond pas sur $HOST:$PORT"

# Vrai si le mot de passe donne permet de se connecter en SYSDBA par le serveur
# (gestionnaire de services : security.db n'accepte pas les connexions distantes)
try_login() {
    fbsvcmgr "$HOST/$PORT:service_mgr" -user SYSDBA -password "$1" info_server_version >/dev/null 2>&1
}

write_pwfile() {
    cat > "$FB_PWFILE" <<EOF
# Password for firebird SYSDBA user
#
# You may want to use the following command for changing it:
#   dpkg-reconfigure firebird3.0
#
# If you change the password manually with isql-fb or gsec, please update it
# here too. Keeping this file in sync with the security database is useful for
# any database maintenance scripts that need to connect as SYSDBA.

ISC_USER=sysdba
ISC_PASSWORD="$NEW_PASS"
EOF
    chmod 600 "$FB_PWFILE"
    chown firebird:firebird "$FB_PWFILE" 2>/dev/null || true
}

if ! try_login "$NEW_PASS"; then
    OLD_PASS=""
    if [ -r "$FB_PWFILE" ]; then
        OLD_PASS=$(sed -n -E 's/^[[:space:]]*ISC_PASSWORD=["'\'']?([^"'\'']*)["'\'']?[[:space:]]*$/\1/p' "$FB_PWFILE" | tail -n 1)
    fi
    if [ -n "$OLD_PASS" ] && try_login "$OLD_PASS"; then
        # Changement par le serveur avec le mot de passe genere a l'installation
        fbsvcmgr "$HOST/$PORT:service_mgr" -user SYSDBA -password "$OLD_PASS" \
            action_modify_user sec_username SYSDBA sec_password "$NEW_PASS" \
            || die "changement du mot de passe SYSDBA impossible"
    else
        # Mot de passe inconnu : acces embarque a la base de securite, serveur arrete
        service "$FB_SERVICE" stop || true
        sleep 1
        echo "create or alter user SYSDBA password '$NEW_PASS' using plugin Srp;" \
            | isql-fb -q -bail -user SYSDBA "$FB_SECDB" \
            || die "changement du mot de passe SYSDBA (acces embarque) impossible"
        chown firebird:firebird "$FB_SECDB"
        service "$FB_SERVICE" start || die "demarrage du service $FB_SERVICE impossible"
        wait_port || die "le serveur ne repond pas sur $HOST:$PORT"
    fi
    try_login "$NEW_PASS" || die "connexion SYSDBA/$NEW_PASS impossible apres changement"
    write_pwfile
fi

echo "setup_firebird: serveur Firebird pret sur $HOST:$PORT (SYSDBA/$NEW_PASS, RelaxedAliasChecking = 1)"
