#!/usr/bin/env python3
"""替身（stand-in）：代替有声小说网站 www.ysts8.com 和程序的更新页面。

在 127.0.0.1 上作为程序的 HTTP 代理（http_proxy）运行，按请求的主机名作答；
所有页面都由旁边的 catalogue.json 算出。媒体文件只认为该集发出的参数，
按命令行给的速率（默认每秒 16000 字节）发送生成的字节。
"""
import argparse
import html
import json
import os
import random
import re
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

SITE_HOST = "www.ysts8.com"
UPDATE_HOST = "lorvetor.example"
SITE_ENCODING = "gb2312"
# 一帧静音 MP3（MPEG-1 Layer III，128 kbit/s），媒体内容由它重复生成
SILENT_FRAME = bytes([0xFF, 0xFB, 0x90, 0xC4]) + bytes(413)


class Site:
    def __init__(self, catalogue, rate, version):
        with open(catalogue, encoding="utf-8") as f:
            self.books = {b["id"]: b for b in json.load(f)["books"]}
        self.rate = rate
        self.version = version
        self.issued = {}
        self.lock = threading.Lock()

    def search(self, keyword):
        items = "".join(
            '<li><a href="/Yshtml/Ys%d.html">%s／%s／%s</a></li>\n'
            % (b["id"], html.escape(b["title"]), html.escape(b["author"]), html.escape(b["reader"]))
            for b in self.books.values() if keyword and (keyword in b["title"] or keyword in b["author"]))
        return '<html><body><a href="/">首页</a>\n<ul class="result">\n%s</ul></body></html>' % items

    def book(self, book):
        items = "".join('<li><a href="/play_%d_%d.html">%s</a></li>\n' % (book["id"], n, html.escape(e["title"]))
                        for n, e in enumerate(book["episodes"], 1))
        return '<html><body><h1>%s</h1><a href="/">首页</a>\n<ul class="list">\n%s</ul></body></html>' % (
            html.escape(book["title"]), items)

    def episode(self, book_id, n):
        key = "%dx%dx%d-%d" % (int(time.time()), book_id, n, random.randint(1000, 99999))
        with self.lock:
            self.issued[key] = (book_id, n)
        return ("<html><body><script type=\"text/javascript\">\nvar url = new Array();\n"
                "url[1]= '/mp3/%d/%d.mp3';\nvar key = '%s';\n</script></body></html>" % (book_id, n, key))

    def update_page(self):
        return "<html><body><h1>网络有声小说播放器</h1><p>%s</p></body></html>" % self.version


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        site = self.server.site
        parts = urlsplit(self.path)
        host = (parts.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        path = parts.path
        if host == UPDATE_HOST and path == "/index.html":
            return self.send_page(site.update_page(), "utf-8")
        if host != SITE_HOST:
            return self.send_error(404)
        if path == "/Ys_so.asp":
            keyword = parse_qs(parts.query, encoding=SITE_ENCODING).get("keyword", [""])[0]
            return self.send_page(site.search(keyword), SITE_ENCODING)
        m = re.fullmatch(r"/Yshtml/Ys(\d+)\.html", path)
        if m and int(m.group(1)) in site.books:
            return self.send_page(site.book(site.books[int(m.group(1))]), SITE_ENCODING)
        m = re.fullmatch(r"/play_(\d+)_(\d+)\.html", path)
        if m and self.episode_of(int(m.group(1)), int(m.group(2))):
            return self.send_page(site.episode(int(m.group(1)), int(m.group(2))), SITE_ENCODING)
        m = re.fullmatch(r"/mp3/(\d+)/(\d+)\.mp3", path)
        if m and self.episode_of(int(m.group(1)), int(m.group(2))):
            with site.lock:
                allowed = site.issued.get(parts.query) == (int(m.group(1)), int(m.group(2)))
            if not allowed:
                return self.send_error(403)
            return self.send_medium(self.episode_of(int(m.group(1)), int(m.group(2)))["size"])
        self.send_error(404)

    def episode_of(self, book_id, n):
        book = self.server.site.books.get(book_id)
        return book["episodes"][n - 1] if book and 1 <= n <= len(book["episodes"]) else None

    def send_page(self, text, encoding):
        body = text.encode(encoding)
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=" + encoding)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def send_medium(self, size):
        self.send_response(200)
        self.send_header("Content-Type", "audio/mpeg")
        self.send_header("Content-Length", str(size))
        self.end_headers()
        chunk = max(1, self.server.site.rate // 10)
        data = SILENT_FRAME * (chunk // len(SILENT_FRAME) + 2)
        sent = 0
        try:
            while sent < size:
                n = min(chunk, size - sent)
                start = sent % len(SILENT_FRAME)
                self.wfile.write(data[start:start + n])
                sent += n
                time.sleep(0.1)
        except (BrokenPipeError, ConnectionResetError):
            pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8118)
    parser.add_argument("--rate", type=int, default=16000, help="媒体发送速率，字节/秒")
    parser.add_argument("--version", default="1.0.0", help="更新页面上发布的版本号")
    parser.add_argument("--catalogue", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "catalogue.json"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.site = Site(args.catalogue, args.rate, args.version)
    print("stand-in site on 127.0.0.1:%d" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
