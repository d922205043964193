#!/usr/bin/env python3
"""Writes the placeholders that stand in for files this source does not hold.

- payload.z: raw deflate of a placeholder x64 PE DLL, not the real proxy; it exports a few Bink
  names and holds the marker text "bink2w64_cw_original.dll" that Install.IsOurProxy looks for.
- table.z: raw deflate of a placeholder translation table, the bare header "CWTRDAT1".
- bink2w64.dll: a stand-in for the game's own Bink DLL (uncompressed), exporting some of those
  names, without the marker.
Prints the size and SHA-256 of the two uncompressed placeholders, for Install's constants.
Run it from anywhere: the files are written beside it.
"""
import hashlib, os, struct, zlib

NAMES = ['BinkClose', 'BinkDoFrame', 'BinkNextFrame', 'BinkOpen', 'BinkWait']


def dll(name, exports, extra=b''):
    """A one-section PE32+ DLL whose section holds the export table, one 'ret' and extra bytes."""
    rva, raw = 0x1000, 0x200
    exports = sorted(exports)
    n = len(exports)
    # Export directory (40 bytes), then the function, name and ordinal arrays, then the strings.
    funcs = rva + 40
    names = funcs + 4 * n
    ords = names + 4 * n
    strings = ords + 2 * n
    blob, offsets = b'', []
    for s in [name] + exports:
        offsets.append(strings + len(blob))
        blob += s.encode('ascii') + b'\0'
    code = strings + len(blob)
    body = struct.pack('<IIHHIIIIIII', 0, 0, 0, 0, offsets[0], 1, n, n, funcs, names, ords)
    body += struct.pack('<%dI' % n, *([code] * n))
    body += struct.pack('<%dI' % n, *offsets[1:])
    body += struct.pack('<%dH' % n, *range(n))
    body += blob + b'\xc3' + extra
    size = (len(body) + 0x1ff) & ~0x1ff
    dos = b'MZ' + b'\0' * 58 + struct.pack('<I', 0x40)
    coff = b'PE\0\0' + struct.pack('<HHIIIHH', 0x8664, 1, 0, 0, 0, 240, 0x2022)
    dirs = struct.pack('<II', rva, 40 + 10 * n + len(blob)) + b'\0' * 8 * 15
    opt = struct.pack('<HBBIIIIIQIIHHHHHHIIIIHHQQQQII', 0x20B, 14, 0, size, 0, 0, 0, rva,
                      0x180000000, 0x1000, 0x200, 6, 0, 0, 0, 6, 0, 0, rva + 0x1000, raw, 0, 2,
                      0x160, 0x100000, 0x1000, 0x100000, 0x1000, 0, 16) + dirs
    sect = struct.pack('<8sIIIIIIHHI', b'.rdata', len(body), rva, size, raw, 0, 0, 0, 0, 0x60000020)
    head = dos + coff + opt + sect
    return head + b'\0' * (raw - len(head)) + body + b'\0' * (size - len(body))


def deflate(data):
    z = zlib.compressobj(9, zlib.DEFLATED, -15)
    return z.compress(data) + z.flush()


here = os.path.dirname(os.path.abspath(__file__))
payload = dll('bink2w64.dll', NAMES, b'bink2w64_cw_original.dll\0')
table = b'CWTRDAT1'
for name, data in (('payload.z', deflate(payload)), ('table.z', deflate(table)),
                   ('bink2w64.dll', dll('bink2w64.dll', NAMES[:3]))):
    with open(os.path.join(here, name), 'wb') as f:
        f.write(data)
for name, data in (('PAYLOAD', payload), ('TABLE', table)):
    print('%s_SIZE = %d; %s_SHA256 = "%s"' % (name, len(data), name, hashlib.sha256(data).hexdigest()))
