#!/usr/bin/env python3
# Stand-in for the families' web portal (synchro.php, erreur.php, recevoir_files.php).
# It is NOT the real portal: it only speaks the protocol OCSSynchro uses (as
# 003_OCSSynchro/src/OCSSynchro/WEBClientOCSSynchro.cs and SynchroManager.cs send and read it)
# and keeps what it receives as JSON files in the data folder, so that a run or a test can read it back.
#
#   python3 stubs/portal/portal.py --port 8089 --data DIR --pass PASSWORD
#
# Admin endpoints (no pass, for tests and runs):
#   GET  /_store[?part=NAME]                  whole store, or one part, as JSON
#   POST /_queue/encaissements?etabID=N       JSON array (or object) of EncaissementSynchro
#   POST /_queue/reservations?etabID=N        JSON array (or object) of ReservationSynchro
#   POST /_queue/logins?etabID=N              JSON array of pupil ids
#   POST /_set/etabInfos?etabID=N             JSON object merged into the etab infos (creates the etab)
import argparse
import json
import os
import sys
import threading
from datetime import datetime, timedelta
from email.parser import BytesParser
from email import policy
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

PARTS = ["etabs", "eleves", "conges", "resasjours", "PelmenoParams", "encaissements",
         "reservations", "logins", "erreurs", "files", "portail"]
ETAT_ACQUITTES = ("7", "8")  # enregistrer_ocs, erreur_ocs
INFOS_DEFAUT = {"display_absence": "0", "display_reservation": "0", "display_bourse": "0",
                "display_encaissement": "0", "produit_actif": "0", "display_passage": "0",
                "resaForNextRepas": "0", "cafeteria_actif": "0", "ventil_resto_active": "0",
                "contact_mail": ""}
REFUS = "ERREUR : acces refuse"

DATA = "."
PASS = None
LOCK = threading.Lock()


def now():
    return datetime.now().strftime("%Y-%m-%d %H:%M:%S")


def load(part):
    fn = os.path.join(DATA, part + ".json")
    if not os.path.exists(fn):
        return [] if part in ("erreurs", "files") else {}
    with open(fn, encoding="utf-8") as f:
        return json.load(f)


def save(part, value):
    fn = os.path.join(DATA, part + ".json")
    with open(fn + ".tmp", "w", encoding="utf-8") as f:
        json.dump(value, f, ensure_ascii=False, indent=1)
    os.replace(fn + ".tmp", fn)


def en_texte(v):
    # The client's classes hold strings (what PHP sends from its database rows).
    if isinstance(v, dict):
        return {k: en_texte(x) for k, x in v.items()}
    if isinstance(v, list):
        return [en_texte(x) for x in v]
    if isinstance(v, bool):
        return "1" if v else "0"
    if isinstance(v, (int, float)):
        return str(v)
    return v


def as_list(v):
    return v if isinstance(v, list) else [v]


# ---- synchro.php : GET ---------------------------------------------------------------

def get_command(cmd, etab, q):
    etabs = load("etabs")
    if cmd == "getNewEtabID":
        nid = max([int(k) for k in etabs] + [0]) + 1
        etabs[str(nid)] = {"created": now(), "infos": dict(INFOS_DEFAUT), "debug": False}
        save("etabs", etabs)
        return str(nid)
    if cmd == "etabIDExists":
        return "1" if etab in etabs else "0"
    if cmd == "etabInfos":
        if etab not in etabs or etabs[etab].get("infos") is None:
            return "null"
        return json.dumps(etabs[etab]["infos"])
    if cmd == "getEncaissements":
        encs = load("encaissements").get(etab, [])
        return json.dumps([e["encaissement"] for e in encs
                           if str(e["encaissement"].get("etat_encaissement_id")) not in ETAT_ACQUITTES])
    if cmd == "getReservations":
        # The client never acknowledges a booking: each one is returned once, then marked delivered
        # (returning it again would save the same booking again).
        allr = load("reservations")
        resas = allr.get(etab, [])
        out = [r["reservation"] for r in resas if not r.get("delivered")]
        for r in resas:
            if not r.get("delivered"):
                r["delivered"] = now()
        if out:
            save("reservations", allr)
        return json.dumps(out)
    if cmd == "newLogin":
        alll = load("logins")
        logins = alll.get(etab, [])
        if "depuis_minutes" in q:
            limite = (datetime.now() - timedelta(minutes=int(q["depuis_minutes"][0]))).strftime("%Y-%m-%d %H:%M:%S")
            choisis = [l for l in logins if l["queued"] >= limite]
        else:
            choisis = [l for l in logins if not l.get("delivered")]
        ids = []
        for l in choisis:
            l["delivered"] = l.get("delivered") or now()
            if l["id"] not in ids:
                ids.append(l["id"])
        if choisis:
            save("logins", alll)
        return ",".join(str(i) for i in ids) if ids else "0"
    if cmd in ("debug", "debug_cancel"):
        if etab not in etabs:
            return "ERREUR : etablissement inconnu " + etab
        etabs[etab]["debug"] = (cmd == "debug")
        save("etabs", etabs)
        return "debug " + ("actif" if cmd == "debug" else "annule") + " pour etabID=" + etab
    if cmd == "test":
        return "test OK etabID=" + etab + (" (connu)" if etab in etabs else " (inconnu)")
    if cmd == "sendEleve":
        return "OK sendEleve : " + str(len(q)) + " parametres recus"
    return "ERREUR : commande inconnue " + cmd


# ---- synchro.php : POST --------------------------------------------------------------

def send_command(cmd, etab, data):
    if cmd == "eleves":
        alle = load("eleves")
        eleves = alle.setdefault(etab, {})
        for el in as_list(data):
            el["_recu"] = now()
            eleves[str(el.get("id"))] = el
        save("eleves", alle)
        return "OK"
    if cmd in ("conges", "resasjours", "PelmenoParams"):
        part = load(cmd)
        part[etab] = data
        save(cmd, part)
        return "OK"
    if cmd == "encaissementWEBEtat":
        alle = load("encaissements")
        for e in alle.get(etab, []):
            if str(e["encaissement"].get("id")) == str(data.get("id")):
                e["encaissement"]["etat_encaissement_id"] = data.get("etat_encaissement_id")
                e["acquitte"] = now()
                e["retour"] = data
                save("encaissements", alle)
                return "OK"
        return "ERREUR : encaissement inconnu " + str(data.get("id"))
    return "ERREUR : commande inconnue " + cmd


# ---- admin ---------------------------------------------------------------------------

def admin(path, q, body):
    etab = q.get("etabID", [""])[0]
    data = json.loads(body.decode("utf-8")) if body else None
    if path == "/_set/etabInfos":
        etabs = load("etabs")
        e = etabs.setdefault(etab, {"created": now(), "infos": dict(INFOS_DEFAUT), "debug": False})
        e["infos"] = dict(e.get("infos") or INFOS_DEFAUT, **en_texte(data))
        save("etabs", etabs)
        return "OK"
    if path == "/_queue/encaissements":
        alle = load("encaissements")
        for x in as_list(data):
            alle.setdefault(etab, []).append({"encaissement": en_texte(x), "queued": now()})
        save("encaissements", alle)
        return "OK"
    if path == "/_queue/reservations":
        allr = load("reservations")
        for x in as_list(data):
            allr.setdefault(etab, []).append({"reservation": en_texte(x), "queued": now(), "delivered": None})
        save("reservations", allr)
        return "OK"
    if path == "/_queue/logins":
        alll = load("logins")
        for x in as_list(data):
            alll.setdefault(etab, []).append({"id": int(x), "queued": now(), "delivered": None})
        save("logins", alll)
        return "OK"
    return None


class Handler(BaseHTTPRequestHandler):
    # HTTP/1.1 so that "Expect: 100-continue" is answered; every connection is closed after one reply.
    protocol_version = "HTTP/1.1"

    def reply(self, text, code=200, ctype="text/plain; charset=utf-8"):
        b = text.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(b)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(b)
        self.close_connection = True

    def body(self):
        if "chunked" in self.headers.get("Transfer-Encoding", "").lower():
            out = b""
            while True:
                n = int(self.rfile.readline().split(b";")[0].strip(), 16)
                if n == 0:
                    self.rfile.readline()
                    return out
                out += self.rfile.read(n)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def do_GET(self):
        self.garde(self.get)

    def do_POST(self):
        self.garde(self.post)

    def garde(self, f):
        try:
            f()
        except Exception as e:
            self.reply("ERREUR : " + type(e).__name__ + " " + str(e), 500)

    def get(self):
        u = urlsplit(self.path)
        q = parse_qs(u.query, keep_blank_values=True)
        with LOCK:
            if u.path == "/_store":
                if "part" in q:
                    return self.reply(json.dumps(load(q["part"][0]), ensure_ascii=False), ctype="application/json; charset=utf-8")
                return self.reply(json.dumps({p: load(p) for p in PARTS}, ensure_ascii=False), ctype="application/json; charset=utf-8")
            if not u.path.endswith("synchro.php"):
                return self.reply("introuvable", 404)
            if "get" in q:
                if q.get("pass", [""])[0] != PASS:
                    return self.reply(REFUS, 403)
                return self.reply(get_command(q["get"][0], q.get("etabID", ["0"])[0], q))
            if "maintenance" in q:
                portail = load("portail")
                portail["maintenance"] = q["maintenance"][0]
                save("portail", portail)
                return self.reply("OK maintenance=" + q["maintenance"][0])
            if "test_header" in q:
                return self.reply("".join(k + ": " + v + "\n" for k, v in self.headers.items()))
            return self.reply("ERREUR : requete inconnue")

    def post(self):
        u = urlsplit(self.path)
        q = parse_qs(u.query, keep_blank_values=True)
        body = self.body()
        with LOCK:
            if u.path.startswith("/_"):
                r = admin(u.path, q, body)
                return self.reply(r) if r is not None else self.reply("introuvable", 404)
            if u.path.endswith("recevoir_files.php"):
                return self.recevoir(body)
            form = parse_qs(body.decode("utf-8", "replace"), keep_blank_values=True)
            f = {k: v[0] for k, v in form.items()}
            if u.path.endswith("erreur.php"):
                erreurs = load("erreurs")
                erreurs.append(dict(f, recu=now()))
                save("erreurs", erreurs)
                return self.reply("OK")
            if not u.path.endswith("synchro.php"):
                return self.reply("introuvable", 404)
            if "send" in f:
                if f.get("pass") != PASS:
                    return self.reply(REFUS, 403)
                try:
                    data = json.loads(f.get("json", ""))
                except ValueError as e:
                    return self.reply("ERREUR : json illisible (" + str(e) + ")")
                return self.reply(send_command(f["send"], f.get("etabID", "0"), data))
            return self.reply("POST recu : " + ", ".join(k + "=" + v for k, v in f.items()))

    def recevoir(self, body):
        ctype = self.headers.get("Content-Type", "")
        msg = BytesParser(policy=policy.HTTP).parsebytes(
            b"Content-Type: " + ctype.encode("latin-1") + b"\r\n\r\n" + body)
        if not msg.is_multipart():
            return self.reply("ERREUR : multipart/form-data attendu")
        for part in msg.iter_parts():
            if part.get_param("name", header="content-disposition") != "file":
                continue
            name = os.path.basename((part.get_filename() or "").replace("\\", "/"))
            if not name:
                return self.reply("ERREUR : nom de fichier absent")
            content = part.get_payload(decode=True) or b""
            os.makedirs(os.path.join(DATA, "files"), exist_ok=True)
            with open(os.path.join(DATA, "files", name), "wb") as out:
                out.write(content)
            files = load("files")
            files.append({"name": name, "size": len(content), "recu": now()})
            save("files", files)
            return self.reply("Fichier " + name + " recu (" + str(len(content)) + " octets)")
        return self.reply("ERREUR : partie 'file' absente")


def main():
    global DATA, PASS
    ap = argparse.ArgumentParser(description="Stand-in for the families' web portal (not the real one)")
    ap.add_argument("--port", type=int, required=True)
    ap.add_argument("--data", required=True)
    ap.add_argument("--pass", dest="password", required=True)
    a = ap.parse_args()
    DATA, PASS = a.data, a.password
    os.makedirs(DATA, exist_ok=True)
    srv = ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
    print("portail (stand-in) sur http://127.0.0.1:%d/synchro.php, donnees dans %s" % (a.port, DATA), flush=True)
    try:
        srv.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    sys.exit(main())
