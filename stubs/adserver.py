#!/usr/bin/env python3
"""Stand-in for the vendor's ad and update server, which cannot be had here.

Answers the update check that Advertising.CheckForUpdateAction makes (/cgi-bin/s?p=...) with
the text of ads.txt beside this file, in UTF-16 as the check decodes it. The program reaches it
through http_proxy, so the code keeps its URLs. Usage: adserver.py [port] (default 8631).
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "ads.txt")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if urlsplit(self.path).path != "/cgi-bin/s":
            self.send_error(404)
            return
        with open(DATA, encoding="utf-8") as f:
            body = f.read().encode("utf-16-le")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-16le")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8631
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
