# Stand-in for the launcher's published site: builds download/ (client zip, hash.txt) and patch/ (versions.txt,
# one patch zip) for server.py to serve; not the real site. Usage: makesite.py SITE_DIR GAME_EXE
import hashlib, os, random, sys, zipfile

site, exe = sys.argv[1], sys.argv[2]


def make_zip(path, files):
    with zipfile.ZipFile(path, "w") as z:
        for name, data in files:
            info = zipfile.ZipInfo(name, (2020, 1, 1, 0, 0, 0))
            big = len(data) > 100000  # random data: stored, not compressed
            z.writestr(info, data, zipfile.ZIP_STORED if big else zipfile.ZIP_DEFLATED)
    print("made %s (%d bytes)" % (path, os.path.getsize(path)))


for d in ("download", "patch"):
    os.makedirs(os.path.join(site, d), exist_ok=True)
client = os.path.join(site, "download", "Lanvevia.zip")
make_zip(client, [("lanvevia.exe", open(exe, "rb").read()), ("version", b"1.0"),
                  ("readme.txt", b"Lanvevia 1.0\n"),
                  ("Lanvevia_Data/data.bin", random.Random(1).randbytes(3000000))])
md5 = hashlib.md5(open(client, "rb").read()).hexdigest()
for path, text in ((os.path.join(site, "download", "hash.txt"), md5 + ",Lanvevia.zip,1.0"),
                   (os.path.join(site, "patch", "versions.txt"), "1.0\n1.1")):
    with open(path, "w") as f:
        f.write(text)
    print("made %s: %s" % (path, text.replace("\n", " ")))
make_zip(os.path.join(site, "patch", "1.0_1.1.zip"),
         [("readme.txt", b"Lanvevia 1.1\n"), ("patchnotes.txt", b"1.1: new readme text and these notes.\n")])
