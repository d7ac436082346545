"""Stand-in for the licence server, which this project does not have. It always refuses.

python3 stubs/lisans_sunucusu.py PORT serves 127.0.0.1:PORT. Every POST, whatever its islem, is answered
with {"ok": false, "mesaj": ...}, naming the operation and the computer code it got. It never sends a key
(anahtar) or a new address (adres), and nothing makes it grant anything.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse


class Sunucu(BaseHTTPRequestHandler):
    def do_POST(self):
        islem = parse_qs(urlparse(self.path).query).get("islem", [""])[0]
        govde = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            kod = json.loads(govde.decode("utf-8")).get("kod", "")
        except (ValueError, AttributeError):
            kod = ""
        yanit = json.dumps({"ok": False, "mesaj": "Lisans sunucusu yerine geçen yerel sunucu '%s' isteğini reddetti; bilgisayar kodu: %s" % (islem, kod)})
        veri = yanit.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(veri)))
        self.end_headers()
        self.wfile.write(veri)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Sunucu).serve_forever()
