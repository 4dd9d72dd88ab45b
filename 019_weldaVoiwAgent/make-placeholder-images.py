#!/usr/bin/env python3
"""Writes the agent's image placeholders (src/images/) and src/Properties/Resources.resx, which
embeds them: a 16x16 icon in one flat colour for each icon Properties/Resources.Designer.cs names
(blue for the tray icon), and the Work_Logo_* bitmaps. The real artwork is not part of the source;
these keep the resources resolvable."""
import os, re, struct, zlib, hashlib

here = os.path.dirname(os.path.abspath(__file__))
src = os.path.join(here, "src")
designer = open(os.path.join(src, "Properties", "Resources.Designer.cs"), encoding="utf-8-sig").read()
resources = re.findall(r"public static System\.Drawing\.(Icon|Bitmap) (\w+) \{", designer)

def colour(name):
    if name.startswith("systray"):
        return (0x3B, 0x69, 0xF2) if name == "systray" else (0xF2, 0x9B, 0x3B)
    h = hashlib.md5(name.encode()).digest()
    return (64 + h[0] % 160, 64 + h[1] % 160, 64 + h[2] % 160)

def ico(rgb, size=16):
    r, g, b = rgb
    pixels = b"".join(bytes((b, g, r, 255)) if 1 <= x < size - 1 and 1 <= y < size - 1 else bytes((b // 2, g // 2, r // 2, 255))
                      for y in range(size) for x in range(size))
    mask = b"\0" * (4 * size)
    header = struct.pack("<IiiHHIIiiII", 40, size, size * 2, 1, 32, 0, len(pixels) + len(mask), 0, 0, 0, 0)
    image = header + pixels + mask
    return struct.pack("<HHH", 0, 1, 1) + struct.pack("<BBBBHHII", size, size, 0, 0, 1, 32, len(image), 22) + image

def png(rgb, width, height):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xffffffff)
    raw = b"".join(b"\0" + bytes(rgb) * width for _ in range(height))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))

out = os.path.join(src, "images")
os.makedirs(out, exist_ok=True)
entries = []
for kind, name in resources:
    if kind == "Icon":
        file, data, clr = name + ".ico", ico(colour(name)), "System.Drawing.Icon"
    else:
        scale = int(name.rsplit("_", 1)[1])
        file, data, clr = name + ".png", png((0x3B, 0x69, 0xF2), 100 * scale // 100, 24 * scale // 100), "System.Drawing.Bitmap"
    with open(os.path.join(out, file), "wb") as f:
        f.write(data)
    entries.append(f'  <data name="{name}" type="System.Resources.ResXFileRef, System.Windows.Forms">\n'
                   f'    <value>..\\images\\{file};{clr}, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a</value>\n  </data>\n')
with open(os.path.join(src, "Properties", "Resources.resx"), "w", encoding="utf-8") as f:
    f.write('<?xml version="1.0" encoding="utf-8"?>\n<root>\n'
            '  <resheader name="resmimetype">\n    <value>text/microsoft-resx</value>\n  </resheader>\n'
            '  <resheader name="version">\n    <value>2.0</value>\n  </resheader>\n'
            '  <resheader name="reader">\n    <value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value>\n  </resheader>\n'
            '  <resheader name="writer">\n    <value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value>\n  </resheader>\n'
            '  <assembly alias="System.Windows.Forms" name="System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" />\n'
            + "".join(entries) + "</root>\n")
print(len(entries), "images in", out)
