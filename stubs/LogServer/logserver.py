#!/usr/bin/env python3
"""Stand-in for the ELVAZO log server that ElvazoDebug.exe (DebugForm.bwLogUploader_DoWork) sends faulty logs to.

  GET  /newsadmin/ws/is_log_uploaded/?data=LIB&user=USER&filename=NAME  -> "YES" if that log is stored, else "NO"
  POST /newsadmin/ws/log_upload/?data=LIB&user=USER   (multipart/form-data, WebClient.UploadFile) -> stores the file

Logs are kept as FOLDER/USER/NAME.  Usage: python3 logserver.py [FOLDER [PORT]]  (default: ./uploads, port 80, the
port of the address in the code; name its host for 127.0.0.1 in /etc/hosts to reach it).
"""
import os, re, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse, parse_qs

FOLDER = sys.argv[1] if len(sys.argv) > 1 else "uploads"
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 80


class Handler(BaseHTTPRequestHandler):
    def stored(self, filename):
        user = parse_qs(urlparse(self.path).query).get("user", [""])[0]
        return os.path.join(FOLDER, re.sub(r"[^\w.-]", "_", user) or "_", os.path.basename(filename))

    def answer(self, code, text):
        body = text.encode()
        self.send_response(code)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if "/is_log_uploaded/" not in self.path:
            return self.answer(404, "unknown")
        name = parse_qs(urlparse(self.path).query).get("filename", [""])[0]
        self.answer(200, "YES" if name and os.path.isfile(self.stored(name)) else "NO")

    def do_POST(self):
        if "/log_upload/" not in self.path:
            return self.answer(404, "unknown")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        boundary = self.headers.get("Content-Type", "").partition("boundary=")[2].strip('"').encode()
        head, _, rest = body.partition(b"\r\n\r\n")
        name = re.search(rb'filename="([^"]+)"', head)
        if not boundary or not name:
            return self.answer(400, "no file")
        path = self.stored(name.group(1).decode())
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "wb") as f:
            f.write(rest[:rest.rfind(b"\r\n--" + boundary)])
        self.answer(200, "OK")


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
