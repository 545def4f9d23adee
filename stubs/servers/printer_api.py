#!/usr/bin/env python3
"""Stand-in for the printer API (setting Server:PrinterAPI).

GET /remote/Notification/PrintAlert/{id_printer_point} -> 200 "OK", and appends the id, one a line, to
stubs/printer-alerts.log (a test reads it to see that a job alerted its printer point). Anything else -> 404.
Usage: printer_api.py PORT
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LOG = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "printer-alerts.log")
PREFIX = "/remote/Notification/PrintAlert/"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = self.path.split("?", 1)[0]
        if not path.startswith(PREFIX) or not path[len(PREFIX):]:
            self.send_error(404)
            return
        with open(LOG, "a", encoding="utf-8") as log:
            log.write(path[len(PREFIX):] + "\n")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", "2")
        self.end_headers()
        self.wfile.write(b"OK")


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
