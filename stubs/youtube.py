#!/usr/bin/env python3
"""Stand-in for YouTube, so that tubetilla can be tried on a machine without network.

Usage: youtube.py FOLDER PORT, then run tubetilla with http_proxy=http://127.0.0.1:PORT.
It listens on 127.0.0.1 only and answers proxy-style requests (absolute URLs) for each
FOLDER/<id>.flv: /watch?v=<id> is a watch page with the title (the first line of FOLDER/<id>.txt,
else the id) and the "video_id" and "t" values; /get_video?video_id=<id>&t=<t> is the FLV when
the token t fits the id. Anything else is 404.
"""
import hashlib
import html
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

folder, port = sys.argv[1], int(sys.argv[2])


def token(video_id):
    return hashlib.sha1(video_id.encode()).hexdigest()[:16]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        video_id = os.path.basename((query.get("v") or query.get("video_id") or [""])[0])
        path = os.path.join(folder, video_id)
        if not video_id or not os.path.isfile(path + ".flv"):
            return self.send_error(404)
        if url.path == "/watch":
            title = video_id
            if os.path.isfile(path + ".txt"):
                title = open(path + ".txt", encoding="utf-8").readline().strip()
            body = ('<html><head><title>YouTube - %s</title></head><body><script>\n'
                    'var swfArgs = {"video_id": "%s", "t": "%s"};\n</script></body></html>'
                    % (html.escape(title), video_id, token(video_id))).encode()
            kind = "text/html; charset=utf-8"
        elif url.path == "/get_video" and query.get("t") == [token(video_id)]:
            body = open(path + ".flv", "rb").read()
            kind = "video/x-flv"
        else:
            return self.send_error(404)
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
