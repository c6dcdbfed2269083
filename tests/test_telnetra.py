"""Runs the built program (dotnet build src) against the ingest stand-in stubs/ingest_server.py."""
import os
import socket
import subprocess
import sys
import tempfile
import time
import unittest

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
FOLDER = "C:\\Audio Research\\Open Radio\\VELVAZO_TELVOVIA\\R1\\"
AUDIO = bytes(range(256)) * 40
BANNER = "=" * 29


def setUpModule():
    global store, server
    store = tempfile.TemporaryDirectory()
    server = subprocess.Popen([sys.executable, ROOT + "/stubs/ingest_server.py", store.name], stderr=subprocess.DEVNULL)
    for _ in range(100):
        with socket.socket() as probe:
            if not probe.connect_ex(("127.0.0.1", 8003)):
                break
        time.sleep(0.1)


def tearDownModule():
    server.terminate()
    server.wait()
    store.cleanup()


def run(*args):
    """The output lines, standard input closed, in a folder that holds a.mp3."""
    with tempfile.TemporaryDirectory() as cwd:
        with open(os.path.join(cwd, FOLDER + "a.mp3"), "wb") as f:
            f.write(AUDIO)
        return subprocess.run([ROOT + "/src/bin/Debug/net10.0/TELNETRA", *args], cwd=cwd, stdin=subprocess.DEVNULL,
                              env=dict(os.environ, http_proxy="http://127.0.0.1:8003"),
                              capture_output=True, encoding="utf-8", timeout=60).stdout.splitlines()


class Telnetra(unittest.TestCase):
    def test_upload_to_local_ingest(self):
        self.assertEqual(run("127.0.0.1", "R1", "LIVE", "a.mp3", "PROD"),
                         ["/local-ingest/live.jsp stored R1/LIVE/a.mp3 (10240 bytes)"])
        with open(os.path.join(store.name, "R1", "LIVE", "a.mp3"), "rb") as f:
            self.assertEqual(f.read(), AUDIO)

    def test_environments(self):
        local = ("http://127.0.0.1:8003", "/local-ingest/live.jsp")
        central = ("http://wr-ingest.ingest-service.example", "/wr-ingest/franchised.jsp")
        for env, ip, (host, path), steps in [("PROD", "127.0.0.1", local, False), ("PRODDEBUG", "127.0.0.1", local, True),
                                             ("DEV", "127.0.0.2", central, True), ("RECETTE", "127.0.0.2", central, False)]:
            with self.subTest(env):
                expected = [path + " stored R1/JINGLE/a.mp3 (10240 bytes)"]
                if steps:
                    expected[:0] = ["1) Recherche du fichier " + FOLDER + "a.mp3", "2) Récupération du fichier : 10240 bytes",
                                    "3) Envoie vers " + host + path + "?radio=R1&type=JINGLE&name=a.mp3", "4) OK"]
                self.assertEqual(run(ip, "R1", "JINGLE", "a.mp3", env), expected)

    def test_error_banner(self):
        self.assertEqual(run("127.0.0.1", "R1", "LIVE", "a.mp3"), [BANNER, "ERROR : Il manque un ou plusieurs "
                         "paramètres. (IP, ID Radio, Type, Nom du fichier, environnement)", BANNER])
        banner, error, end = run("127.0.0.1", "R1", "LIVE", "b.mp3", "PROD")
        self.assertEqual((banner, end), (BANNER, BANNER))
        self.assertTrue(error.startswith("ERROR : "), error)
        self.assertIn(FOLDER + "b.mp3", error)
