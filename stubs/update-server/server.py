#!/usr/bin/env python3
"""Stand-in for the update server: a static HTTP server for a folder (default: www/ beside this file)
that also takes the proxy form of a request (GET http://update.example/update.xml), so the program
reaches it through http_proxy=http://127.0.0.1:PORT.

Usage: python3 server.py PORT [FOLDER]
"""
import functools
import http.server
import os
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        # proxy form: keep only the path of an absolute URL
        return super().translate_path(urllib.parse.urlsplit(path).path or '/')


if __name__ == '__main__':
    port = int(sys.argv[1])
    folder = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), 'www')
    handler = functools.partial(Handler, directory=folder)
    http.server.ThreadingHTTPServer(('127.0.0.1', port), handler).serve_forever()
