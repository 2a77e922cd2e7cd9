# Stand-in for the license server: refuses every request with 403.
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Refuse(BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(403, "This computer is not activated.")
        self.end_headers()


HTTPServer(("127.0.0.1", int(sys.argv[1])), Refuse).serve_forever()
