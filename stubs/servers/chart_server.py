#!/usr/bin/env python3
"""Stand-in for the chart renderer (setting Server:ChartServer). Not a renderer: a plain stand-in.

GET /chart?width=W&height=H&c=<chart JSON> -> 200 image/png, a blank white PNG of W x H pixels (c is not drawn).
A missing or non-numeric width/height -> 400. Usage: chart_server.py PORT
"""
import struct
import sys
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


def white_png(width, height):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xFFFFFFFF)

    row = b"\x00" + b"\xff" * (3 * width)
    header = struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(row * height))
            + chunk(b"IEND", b""))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        if url.path != "/chart":
            self.send_error(404)
            return
        try:
            width, height = int(query["width"][0]), int(query["height"][0])
        except (KeyError, ValueError):
            self.send_error(400, "width and height are required numbers")
            return
        png = white_png(width, height)
        self.send_response(200)
        self.send_header("Content-Type", "image/png")
        self.send_header("Content-Length", str(len(png)))
        self.end_headers()
        self.wfile.write(png)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
