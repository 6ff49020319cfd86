# Stand-in for the TALDAVEL server's sign-in endpoint, written for this project: answers
# GET /taldavelConsole/rest/auth/user over HTTPS with 401 and a Basic challenge, 200 for a user and
# password of the users file ("user:password" lines), 401 otherwise.
# Usage: python3 server.py PORT USERS_FILE CERT_FILE KEY_FILE
import base64
import http.server
import ssl
import sys

port, users_file, cert_file, key_file = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
with open(users_file) as f:
    users = dict(line.strip().split(":", 1) for line in f if ":" in line)


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path.split("?")[0] != "/taldavelConsole/rest/auth/user":
            return self.answer(404, b"")
        auth = self.headers.get("Authorization", "")
        if auth.startswith("Basic "):
            user, _, password = base64.b64decode(auth[6:]).decode("utf-8").partition(":")
            if user in users and users[user] == password:
                return self.answer(200, ('{"user": "%s"}' % user).encode("utf-8"))
        self.answer(401, b"", {"WWW-Authenticate": 'Basic realm="TALDAVEL"'})

    def answer(self, code, body, headers=None):
        self.send_response(code)
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert_file, key_file)
server = http.server.HTTPServer(("127.0.0.1", port), Handler)
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
