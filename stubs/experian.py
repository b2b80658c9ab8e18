#!/usr/bin/env python3
"""Stand-in for Experian's services (EmailValidate, PhoneValidate, address search),
answering on localhost for the page's settings in src/Web.config. Usage: python3 stubs/experian.py [port]"""
import json, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

ADDRESSES = [("10", "Smith Street", "Fitzroy", "VIC", "3065"),
             ("42", "Smith Street", "Darwin City", "NT", "0800"),
             ("25", "George Street", "Sydney", "NSW", "2000"),
             ("1", "Queen Street", "Brisbane City", "QLD", "4000"),
             ("100", "King William Street", "Adelaide", "SA", "5000"),
             ("8", "Hay Street", "Perth", "WA", "6000")]


def validate_email(body):
    email = body.get("inputEmail") or ""
    ok = re.fullmatch(r"[^@]+@[^@\s]*\.[^@\s]*", email) is not None
    return {"Email": email, "Certainty": "verified" if ok else "invalid"}


def validate_phone(body):
    number = re.sub(r"[\s\-.()]", "", body.get("PhoneNumber") or "")
    ok = re.fullmatch(r"\+?\d{8,15}", number) is not None
    digits = ("+" if number.startswith("+") else "") + re.sub(r"\D", "", number)
    return {"PhoneNumber": digits, "Certainty": "verified" if ok else "invalid"}


def search(host, query):
    words = query.get("query", [""])[0].lower().split() or [""]
    results = []
    for i, address in enumerate(ADDRESSES):
        text = "{} {}, {} {} {}".format(*address)
        lowered = text.lower()
        if all(word in lowered for word in words):
            start = lowered.index(words[0])
            results.append({"suggestion": text, "matched": [start, start + len(words[0])],
                            "format": f"http://{host}/capture/address/v2/format?country=AUS&id={i}"})
    results = results[:int(query.get("take", ["7"])[0])]
    return {"count": len(results), "results": results}


def format_address(host, query):
    i = query.get("id", [""])[0]
    if not i.isdigit() or int(i) >= len(ADDRESSES):
        return None
    number, street, locality, state, postcode = ADDRESSES[int(i)]
    return {"address": [{"addressLine1": f"{number} {street}"}, {"locality": locality}, {"province": state},
                        {"postalCode": postcode}, {"country": "AUSTRALIA"}],
            "components": [{"streetNumber": number}, {"street": street}, {"locality": locality},
                           {"stateCode": state}, {"postalCode": postcode}]}


GETS = {"/capture/address/v2/search": search, "/capture/address/v2/format": format_address}
POSTS = {"/sync/queryresult/EmailValidate/1.0/": validate_email,
         "/sync/queryresult/PhoneValidate/3.0/": validate_phone}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, data):
        payload = json.dumps(data).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def route(self, service, *args):
        if not self.headers.get("Auth-Token"):
            return self.answer(401, {"error": "Auth-Token required"})
        data = service(*args) if service else None
        if data is None:
            return self.answer(404, {"error": "not found"})
        self.answer(200, data)

    def do_GET(self):
        url = urlsplit(self.path)
        self.route(GETS.get(url.path), self.headers.get("Host"), parse_qs(url.query))

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or "{}")
        self.route(POSTS.get(self.path), body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8081), Handler).serve_forever()
