#!/usr/bin/env python3
"""Stand-in for the employee sign-in service behind IUserService.ConectHtds (setting HTDS:SignInUrl). A plain
stand-in: it holds the employees of employees.json, each with a salted PBKDF2-SHA256 hash of its password.

POST /login, body JSON {"user": "<employee user, the User's id_external>", "password": "<password>"}
  -> 200 {"user": {idEmpleado, nombre, aPaterno, aMaterno, idSuc, sucursal, razonSoc, razonSocShort, idRazonSocial,
                   idPuesto, puesto, privilegio, sucursalesSecundarias}}   (the shape of BaseRespuesta/UserJWT)
  -> 401 {"user": null, "error": "..."} for an unknown user or a wrong password
  -> 400 {"user": null, "error": "..."} when the body is not JSON with "user" and "password"
Add an employee: signin_server.py --hash PASSWORD prints the salt and hash to put in employees.json.
Usage: signin_server.py PORT
"""
import hashlib
import hmac
import json
import os
import secrets
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

EMPLOYEES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "employees.json")
ROUNDS = 100000


def password_hash(password, salt):
    return hashlib.pbkdf2_hmac("sha256", password.encode("utf-8"), bytes.fromhex(salt), ROUNDS).hex()


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        payload = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def do_POST(self):
        if self.path.split("?", 1)[0] != "/login":
            self.reply(404, {"user": None, "error": "not found"})
            return
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)))
            user, password = str(body["user"]), str(body["password"])
        except (ValueError, KeyError, TypeError):
            self.reply(400, {"user": None, "error": "body must be JSON with user and password"})
            return
        with open(EMPLOYEES, encoding="utf-8") as source:
            employee = json.load(source).get(user)
        if employee is None or not hmac.compare_digest(password_hash(password, employee["salt"]), employee["hash"]):
            self.reply(401, {"user": None, "error": "usuario o contrasena incorrectos"})
            return
        self.reply(200, {"user": employee["profile"]})


if __name__ == "__main__":
    if sys.argv[1] == "--hash":
        salt = secrets.token_hex(16)
        print(json.dumps({"salt": salt, "hash": password_hash(sys.argv[2], salt)}))
    else:
        ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
