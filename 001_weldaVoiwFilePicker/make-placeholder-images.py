#!/usr/bin/env python3
"""Writes the picker's image placeholders (src/images/): a blank 16x16 PNG or ICO for each image
file the code and XAML name, and the bitmaps Properties/Resource.resx embeds. The real artwork is
not part of the source; these keep the pack URIs and resources resolvable."""
import os, re, struct, zlib

here = os.path.dirname(os.path.abspath(__file__))
src = os.path.join(here, "src")
names = set()
for root, _, files in os.walk(src):
    for f in files:
        if f.endswith((".cs", ".xaml")):
            text = open(os.path.join(root, f), encoding="utf-8-sig").read()
            names.update(re.findall(r'images/([A-Za-z0-9_]+\.(?:png|ico))', text))
            if f == "ImageConverter.cs":
                names.update(re.findall(r'"([A-Za-z0-9_]+\.(?:png|ico))"', text))
names.update(n + ".png" for n in ("Categories", "imFolderIcon", "imWorkSpaceIcon", "Recent_Emails", "Record", "Search_Folder", "Tab_Folder"))
names.update(("Category_Matters.ico", "Workspace_Link.ico"))

def png(size=16):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xffffffff)
    raw = b"".join(b"\0" + b"\0\0\0\0" * size for _ in range(size))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", size, size, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))

def ico(size=16):
    image = png(size)
    return struct.pack("<HHH", 0, 1, 1) + struct.pack("<BBBBHHII", size, size, 0, 0, 1, 32, len(image), 22) + image

out = os.path.join(src, "images")
os.makedirs(out, exist_ok=True)
seen = set()
for name in sorted(names):
    if name.lower() in seen:  # pack URIs ignore case: one file serves both spellings
        continue
    seen.add(name.lower())
    with open(os.path.join(out, name), "wb") as f:
        f.write(ico() if name.endswith(".ico") else png())
print(len(seen), "images in", out)
