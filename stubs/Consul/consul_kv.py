# Stand-in for a Consul agent's key-value HTTP API (no Consul server can be had here): PUT, GET
# (?raw, ?recurse) and DELETE (?recurse) on /v1/kv/<key>, values kept in memory.
# Usage: python3 consul_kv.py [port]   (default 8500, on 127.0.0.1)
import base64
import json
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

store = {}
lock = threading.Lock()
index = [0]


class Handler(BaseHTTPRequestHandler):
    def target(self):
        url = urlsplit(self.path)
        if not url.path.startswith("/v1/kv/"):
            return None, None
        return unquote(url.path[len("/v1/kv/"):]), parse_qs(url.query, keep_blank_values=True)

    def reply(self, status, body, content_type="application/json"):
        data = body.encode() if isinstance(body, str) else body
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_PUT(self):
        key, _ = self.target()
        if key is None:
            return self.reply(404, "")
        value = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        with lock:
            index[0] += 1
            created = store.get(key, (None, index[0]))[1]
            store[key] = (value, created, index[0])
        self.reply(200, "true")

    def do_GET(self):
        key, query = self.target()
        if key is None:
            return self.reply(404, "")
        with lock:
            keys = sorted(k for k in store if k.startswith(key)) if "recurse" in query else [k for k in [key] if k in store]
            items = [(k,) + store[k] for k in keys]
        if not items:
            return self.reply(404, "")
        if "raw" in query:
            return self.reply(200, items[0][1], "application/octet-stream")
        self.reply(200, json.dumps([{"LockIndex": 0, "Key": k, "Flags": 0, "Value": base64.b64encode(v).decode(),
                                     "CreateIndex": c, "ModifyIndex": m} for k, v, c, m in items]))

    def do_DELETE(self):
        key, query = self.target()
        if key is None:
            return self.reply(404, "")
        with lock:
            for k in [k for k in store if (k.startswith(key) if "recurse" in query else k == key)]:
                del store[k]
        self.reply(200, "true")

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8500), Handler).serve_forever()
