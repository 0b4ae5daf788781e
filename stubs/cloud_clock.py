#!/usr/bin/env python3
"""Stand-in for the AlphaControl cloud's clock (GET /utcnow) and, with --ntp, for the NTP
server time.windows.com. Both answer with this machine's own UTC clock.

    python3 stubs/cloud_clock.py [HOST:PORT] [--ntp]

HOST:PORT defaults to 127.0.0.1:8180; --ntp also answers NTP client requests on UDP
127.0.0.1:123 (needs root)."""
import datetime
import http.server
import socket
import struct
import sys
import threading
import time

NTP_EPOCH_OFFSET = 2208988800  # seconds from 1900-01-01 to 1970-01-01


class CloudClock(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path != "/utcnow":
            self.send_error(404)
            return
        now = datetime.datetime.now(datetime.timezone.utc)
        # .NET's round-trip ("o") format: seven fraction digits and a Z.
        body = (now.strftime("%Y-%m-%dT%H:%M:%S.%f") + "0Z").encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def ntp_timestamp(seconds):
    return struct.pack("!II", int(seconds) + NTP_EPOCH_OFFSET, int((seconds % 1) * 2**32))


def serve_ntp():
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(("127.0.0.1", 123))
    while True:
        request, client = sock.recvfrom(512)
        if len(request) < 48:
            continue
        received = ntp_timestamp(time.time())
        version = (request[0] >> 3) & 7
        # LI 0, the client's version, mode 4 (server); stratum 1, poll 4, precision -20.
        header = bytes([(version << 3) | 4, 1, 4, 0xEC]) + bytes(8) + b"LOCL"
        reply = header + received + request[40:48] + received + ntp_timestamp(time.time())
        sock.sendto(reply, client)


def main(args):
    address = next((a for a in args if not a.startswith("--")), "127.0.0.1:8180")
    host, port = address.rsplit(":", 1)
    if "--ntp" in args:
        threading.Thread(target=serve_ntp, daemon=True).start()
    print(f"cloud clock on http://{host}:{port}/utcnow" + (", NTP on udp 127.0.0.1:123" if "--ntp" in args else ""), flush=True)
    http.server.ThreadingHTTPServer((host, int(port)), CloudClock).serve_forever()


if __name__ == "__main__":
    main(sys.argv[1:])
