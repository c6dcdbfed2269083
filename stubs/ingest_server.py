"""Stand-in for the ingest service, which can't be had here: the station's local ingest and the
central one, also when asked as an HTTP proxy (http_proxy=http://127.0.0.1:8003).
Usage: python3 stubs/ingest_server.py [store folder]   (listens on 127.0.0.1:8003 until stopped)"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PATHS = ("/local-ingest/live.jsp", "/wr-ingest/franchised.jsp")
STORE = sys.argv[1] if len(sys.argv) > 1 else "ingest-store"


class Ingest(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        url = urlsplit(self.path)  # as a proxy, the request line holds the whole URL
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if url.path not in PATHS:
            return self.reply(404, "not found: " + url.path)
        query = {key: values[0] for key, values in parse_qs(url.query).items()}
        stored = os.path.join(query["radio"], query["type"], query["name"])
        target = os.path.join(STORE, stored)
        os.makedirs(os.path.dirname(target), exist_ok=True)
        with open(target, "wb") as f:
            f.write(body)
        self.reply(200, "%s stored %s (%d bytes)" % (url.path, stored, len(body)))

    def reply(self, code, text):
        data = (text + "\n").encode()
        self.send_response(code)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


ThreadingHTTPServer(("127.0.0.1", 8003), Ingest).serve_forever()
