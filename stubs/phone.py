#!/usr/bin/env python3
"""Plain stand-in for the CamPort phone app, which can't be had here.

It announces itself every second with a UDP datagram {"name", "port"} to 127.0.0.1:4747, as the
app does on the Wi-Fi network, and serves the app's HTTP control port on 127.0.0.1 at port+1:
GET /v1/phone/name and /v1/phone/battery_info, PUT /v1/camera/switch, /torch_toggle and
/autofocus; anything else answers 404. It streams no video. It prints each request that it gets.

    python3 stubs/phone.py [--name NAME] [--port 4747] [--battery 80]
"""
import argparse
import json
import socket
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
parser.add_argument("--name", default="CamPort Test Phone")
parser.add_argument("--port", type=int, default=4747)
parser.add_argument("--battery", type=int, default=80)
options = parser.parse_args()
camera = {"camera": "back", "torch": False, "focus_runs": 0}


class Control(BaseHTTPRequestHandler):
    def answer(self, status, text):
        body = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if self.path == "/v1/phone/name":
            self.answer(200, options.name)
        elif self.path == "/v1/phone/battery_info":
            self.answer(200, str(options.battery))
        else:
            self.answer(404, "not found")

    def do_PUT(self):
        if self.path == "/v1/camera/switch":
            camera["camera"] = "front" if camera["camera"] == "back" else "back"
        elif self.path == "/v1/camera/torch_toggle":
            camera["torch"] = not camera["torch"]
        elif self.path == "/v1/camera/autofocus":
            camera["focus_runs"] += 1
        else:
            return self.answer(404, "not found")
        self.answer(200, json.dumps(camera))

    def do_POST(self):
        self.answer(404, "not found")

    do_DELETE = do_POST

    def log_message(self, format, *args):
        print("phone: " + format % args, flush=True)


def announce():
    with socket.socket(socket.AF_INET, socket.SOCK_DGRAM) as udp:
        message = json.dumps({"name": options.name, "port": options.port}).encode("utf-8")
        while True:
            udp.sendto(message, ("127.0.0.1", 4747))
            time.sleep(1)


threading.Thread(target=announce, daemon=True).start()
server = ThreadingHTTPServer(("127.0.0.1", options.port + 1), Control)
print(f"phone: {options.name} announces port {options.port}; control on 127.0.0.1:{options.port + 1}", flush=True)
server.serve_forever()
