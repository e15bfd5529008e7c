#!/usr/bin/env python3
# STAND-IN for the remote database server of FuelConfigurator (the real one is not part of these sources).
# A plain sign-in service on 127.0.0.1, nothing more: it speaks the format of RemoteDB/RemoteDBHandler.cs.
#   POST /login  {"email": "...", "password": "..."}
#     200 {"apiKey": "<new random key for every login>"}
#     401 {"errors": [{"code": "wrong_password", "message": "..."}]}   (unknown e-mail: "unknown_user")
#     400 {"errors": [{"code": "bad_request", "message": "..."}]}
# Usage:  python3 remote-db-server.py PORT USERS
#   USERS: a json file {"email": "password", ...} or inline pairs "email:password,email2:password2"
# The program finds it through "RemoteDbAddress": "http://127.0.0.1:PORT" in UserData/settings.json.
import json
import os
import secrets
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def load_users(arg):
    if os.path.isfile(arg):
        with open(arg, encoding="utf-8") as f:
            return dict(json.load(f))
    return dict(pair.split(":", 1) for pair in arg.split(",") if pair)


class Handler(BaseHTTPRequestHandler):
    users = {}

    def reply(self, status, body):
        data = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, status, code, message):
        self.reply(status, {"errors": [{"code": code, "message": message}]})

    def do_POST(self):
        if self.path.rstrip("/") != "/login":
            self.error(404, "not_found", "Unknown path " + self.path)
            return
        try:
            length = int(self.headers.get("Content-Length") or 0)
            request = json.loads(self.rfile.read(length).decode("utf-8"))
            email, password = request["email"], request["password"]
        except (ValueError, KeyError, TypeError):
            self.error(400, "bad_request", "Expected JSON {\"email\": ..., \"password\": ...}")
            return
        if email not in self.users:
            self.error(401, "unknown_user", "Unknown user " + str(email))
        elif self.users[email] != password:
            self.error(401, "wrong_password", "Wrong password")
        else:
            self.reply(200, {"apiKey": secrets.token_hex(16)})


def main():
    if len(sys.argv) != 3:
        sys.exit("usage: remote-db-server.py PORT USERS(json file | email:password,...)")
    Handler.users = load_users(sys.argv[2])
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print(f"remote-db stand-in on http://127.0.0.1:{sys.argv[1]} ({len(Handler.users)} users)", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
