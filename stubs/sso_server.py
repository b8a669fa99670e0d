#!/usr/bin/env python3
"""Stand-in for the web system that a plug-in signs into and for the portal's ssoCount.jsp.

Usage: sso_server.py PORT USER:PASSWORD [USER:PASSWORD ...]  (listens on 127.0.0.1)
"""
import collections, http.cookies, http.server, secrets, sys, urllib.parse

users = dict(pair.split(':', 1) for pair in sys.argv[2:])
sessions = {}
counts = collections.Counter()


class Handler(http.server.BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def session(self):
        cookie = http.cookies.SimpleCookie(self.headers.get('Cookie', ''))
        return cookie['sid'].value if 'sid' in cookie else None

    def answer(self, text, headers=()):
        self.send_response(200)
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(text.encode() + b'\n')

    def do_POST(self):
        form = urllib.parse.parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode())
        user, password = form.get('username', [''])[0], form.get('password', [''])[0]
        if self.path != '/login' or users.get(user) != password:
            return self.answer('wrong user or password')
        sid = secrets.token_hex(16)
        sessions[sid] = user
        self.answer('welcome ' + user, [('Set-Cookie', 'sid=%s; Path=/' % sid)])

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        user = sessions.get(self.session())
        if url.path == '/verify':
            self.answer('', [('ssoState', '200' if user else '401')])
        elif url.path == '/logout':
            sessions.pop(self.session(), None)
            self.answer('signed out')
        elif url.path == '/html/portlet/sso_app/ssoCount.jsp':
            query = urllib.parse.parse_qs(url.query)
            counts[query.get('userid', [''])[0], query.get('loginsystem', [''])[0]] += 1
            self.answer('counted')
        elif url.path == '/counts':
            self.answer('\n'.join('%s %s %d' % (u, s, n) for (u, s), n in sorted(counts.items())))
        else:
            self.answer('signed in as ' + user if user else 'nobody is signed in')


http.server.HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
