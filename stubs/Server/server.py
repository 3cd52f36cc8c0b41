# Stand-in for the launcher's download, patch and telemetry server: serves files below --root (Range, HEAD)
# at a set rate and appends each POST below /api/ to ROOT/api.log; not the real server.
import argparse, os, sys, threading, time, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

ap = argparse.ArgumentParser()
ap.add_argument("--root", required=True)
ap.add_argument("--port", type=int, default=0)
ap.add_argument("--rate", type=int, default=512000, help="bytes per second")
opt = ap.parse_args()
ROOT = os.path.realpath(opt.root)
LOCK = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # answers Expect: 100-continue; each response still closes

    def log_request(self, code="-", size="-"):
        sys.stderr.write("%s %s %s\n" % (self.command, self.path, getattr(code, "value", code)))

    def log_message(self, *args):
        pass

    def handle(self):
        try:
            super().handle()
        except (ConnectionError, TimeoutError):
            pass

    def head(self, code, length, *headers):
        self.send_response(code)
        for h in headers + (("Content-Length", str(length)), ("Connection", "close")):
            self.send_header(*h)
        self.end_headers()

    def do_HEAD(self):
        self.do_GET(False)

    def do_GET(self, body=True):
        rel = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path).lstrip("/")
        path = os.path.realpath(os.path.join(ROOT, rel))
        if not path.startswith(ROOT + os.sep) or not os.path.isfile(path):
            return self.send_error(404)
        size = os.path.getsize(path)
        start, end, extra = 0, size - 1, ()
        a, _, b = self.headers.get("Range", "").partition("=")[2].strip().partition("-")
        if a.isdigit() and (b == "" or b.isdigit()):
            start, end = int(a), min(int(b or size - 1), size - 1)
            if start > end:
                return self.head(416, 0, ("Content-Range", "bytes */%d" % size))
            extra = (("Content-Range", "bytes %d-%d/%d" % (start, end, size)),)
        self.head(206 if extra else 200, end - start + 1, ("Content-Type", "application/octet-stream"),
                  ("Accept-Ranges", "bytes"), *extra)
        left, sent, t0, chunk = end - start + 1, 0, time.monotonic(), max(1, min(65536, opt.rate // 20))
        with open(path, "rb") as f:
            f.seek(start)
            while body and left > 0:
                data = f.read(min(chunk, left))
                self.wfile.write(data)
                left -= len(data)
                sent += len(data)
                time.sleep(max(0.0, t0 + sent / opt.rate - time.monotonic()))

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if not self.path.startswith("/api/"):
            return self.send_error(404)
        line = data.decode("utf-8", "replace").replace("\r", " ").replace("\n", " ")
        with LOCK, open(os.path.join(ROOT, "api.log"), "a", encoding="utf-8") as f:
            f.write("%s %s\n" % (self.path, line))
        self.head(200, 12, ("Content-Type", "application/json"))
        self.wfile.write(b'{"code":200}')


srv = ThreadingHTTPServer(("127.0.0.1", opt.port), Handler)
print("listening on 127.0.0.1:%d" % srv.server_address[1], flush=True)
try:
    srv.serve_forever()
except KeyboardInterrupt:
    pass
