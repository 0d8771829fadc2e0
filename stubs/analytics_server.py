# Stands in for the game's analytics server: stores posted events, answers their ids; GET lists them.
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

events = {}


class Handler(BaseHTTPRequestHandler):
    def answer(self, data):
        body = json.dumps(data).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        batch = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        for e in batch["events"]:
            events[e["eventUuid"]] = e
        self.answer({"result": [e["eventUuid"] for e in batch["events"]]})

    def do_GET(self):
        self.answer({"events": list(events.values())})

    def log_message(self, *args):
        pass


server = HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8765), Handler)
print(server.server_port, flush=True)
server.serve_forever()
