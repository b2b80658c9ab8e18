#!/usr/bin/env python3
"""Stand-in for Experian's services (EmailValidate, PhoneValidate), answering on localhost
for the page's settings in src/Web.config. Usage: python3 stubs/experian.py [port]"""
import json, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def validate_email(body):
    email = body.get("inputEmail") or ""
    ok = re.fullmatch(r"[^@]+@[^@\s]*\.[^@\s]*", email) is not None
    return {"Email": email, "Certainty": "verified" if ok else "invalid"}


def validate_phone(body):
    number = re.sub(r"[\s\-.()]", "", body.get("PhoneNumber") or "")
    ok = re.fullmatch(r"\+?\d{8,15}", number) is not None
    digits = ("+" if number.startswith("+") else "") + re.sub(r"\D", "", number)
    return {"PhoneNumber": digits, "Certainty": "verified" if ok else "invalid"}


POSTS = {"/sync/queryresult/EmailValidate/1.0/": validate_email,
         "/sync/queryresult/PhoneValidate/3.0/": validate_phone}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, data=None):
        payload = json.dumps(data).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or "{}")
        if not self.headers.get("Auth-Token"):
            self.answer(401, {"error": "Auth-Token required"})
        elif self.path in POSTS:
            self.answer(200, POSTS[self.path](body))
        else:
            self.answer(404, {"error": "not found"})


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8081), Handler).serve_forever()
