#!/usr/bin/env python3
"""Stand-in for the MELVEZA boards on the serial bus (not the real hardware).

Opens a pseudo-terminal, links it at the port named in konfigurace.txt and answers the datagrams
as ../shared/protocol.md describes: a plain store of registers per board id, read from desky.txt
(`id register value` a line); an id that desky.txt does not hold does not answer. Lines
`id register value` written to the FIFO `<port>.fifo` change the store while it runs.
Beyond the store: a broadcast writes to every board whose id starts with the given char; a firing
(write X U) answers `<id>:XU`, then `<id>:XD`, and every board in mode M that has capture rows
(zaznam_<id>.txt, raw `u,i,ref` a line) goes to mode D with L = their count; load T sends all rows,
load S<n> row n, each as `n,u,i,ref,crc`; mode R falls back to I two seconds after it was written.
Usage: melveza.py [konfigurace.txt]
"""
import os
import pty
import select
import signal
import sys
import time
import tty

ZDE = os.path.dirname(os.path.abspath(__file__))


def nacti_port(konfigurace):
    with open(konfigurace, encoding="utf-8") as f:
        for radek in f:
            if radek.startswith("port="):
                return radek[5:].strip()
    raise SystemExit("konfigurace bez port=")


def nacti_desky():
    desky = {}
    with open(os.path.join(ZDE, "desky.txt"), encoding="utf-8") as f:
        for radek in f:
            casti = radek.split()
            if len(casti) == 3 and not radek.startswith("#"):
                desky.setdefault(casti[0], {})[casti[1]] = casti[2]
    zaznamy = {}
    for id in desky:
        soubor = os.path.join(ZDE, "zaznam_%s.txt" % id)
        if os.path.exists(soubor):
            with open(soubor, encoding="utf-8") as f:
                zaznamy[id] = [r.strip() for r in f if r.strip() and not r.startswith("#")]
    return desky, zaznamy


class Sbernice:
    def __init__(self, desky, zaznamy, master):
        self.desky = desky
        self.zaznamy = zaznamy
        self.master = master
        self.casovace = []  # (kdy, funkce)

    def posli(self, text):
        data = text.encode("ascii", "replace")
        while data:
            data = data[os.write(self.master, data):]

    def radek_zaznamu(self, id, n):
        text = "%d,%s," % (n, self.zaznamy[id][n])
        return "%s%d\n" % (text, sum(ord(c) for c in text) & 0xFFFF)

    def zapis(self, id, reg, hodnota):
        self.desky[id][reg] = hodnota
        if reg == "M" and hodnota == "R":
            self.casovace.append((time.time() + 2.0, lambda: self.konec_mereni_r(id)))

    def konec_mereni_r(self, id):
        if self.desky[id].get("M") == "R":
            self.desky[id]["M"] = "I"

    def odpal(self, id):
        self.posli("%s:XU\n" % id)
        for jine, registry in self.desky.items():
            if registry.get("M") == "M" and self.zaznamy.get(jine):
                registry["M"] = "D"
                registry["L"] = str(len(self.zaznamy[jine]))
        self.casovace.append((time.time() + 0.2, lambda: self.posli("%s:XD\n" % id)))

    def datagram(self, text):
        if text.startswith("B") and len(text) >= 4 and text[2] == "W":
            for id in self.desky:
                if id.startswith(text[1]):
                    self.zapis(id, text[3], text[4:])
            return
        if not text.startswith("A"):
            return
        for id in sorted(self.desky, key=len, reverse=True):
            if text.startswith(id, 1) and len(text) > len(id) + 2:
                op, reg, hodnota = text[len(id) + 1], text[len(id) + 2], text[len(id) + 3:]
                break
        else:
            return
        if op == "R" and reg in self.desky[id]:
            self.posli("%s:%s%s\n" % (id, reg, self.desky[id][reg]))
        elif op == "W" and reg == "X" and hodnota == "U":
            self.zapis(id, reg, hodnota)
            self.odpal(id)
        elif op in "WS":
            self.zapis(id, reg, hodnota)
        elif op == "L" and id in self.zaznamy:
            if reg == "T":
                self.posli("".join(self.radek_zaznamu(id, n) for n in range(len(self.zaznamy[id]))))
            elif reg == "S" and hodnota.isdigit() and int(hodnota) < len(self.zaznamy[id]):
                self.posli(self.radek_zaznamu(id, int(hodnota)))

    def ovladani(self, radek):
        casti = radek.split()
        if len(casti) == 3 and casti[0] in self.desky:
            self.desky[casti[0]][casti[1]] = casti[2]

    def casy(self):
        ted = time.time()
        for kdy, co in [c for c in self.casovace if c[0] <= ted]:
            self.casovace.remove((kdy, co))
            co()


def main():
    konfigurace = sys.argv[1] if len(sys.argv) > 1 else os.path.join(ZDE, "..", "src", "konfigurace.txt")
    port = nacti_port(konfigurace)
    fifo = port + ".fifo"
    desky, zaznamy = nacti_desky()
    master, slave = pty.openpty()
    tty.setraw(slave)
    for cesta in (port, fifo):
        if os.path.lexists(cesta):
            os.remove(cesta)
    os.mkfifo(fifo)
    ctl = os.open(fifo, os.O_RDWR | os.O_NONBLOCK)
    os.symlink(os.ttyname(slave), port)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    sbernice = Sbernice(desky, zaznamy, master)
    print("melveza: %s -> %s" % (port, os.ttyname(slave)), flush=True)
    prijato, ovladano = b"", b""
    try:
        while True:
            pripravene, _, _ = select.select([master, ctl], [], [], 0.05)
            if master in pripravene:
                prijato += os.read(master, 4096)
                while b";" in prijato:
                    text, prijato = prijato.split(b";", 1)
                    sbernice.datagram(text.decode("ascii", "replace").strip())
            if ctl in pripravene:
                ovladano += os.read(ctl, 4096)
                while b"\n" in ovladano:
                    radek, ovladano = ovladano.split(b"\n", 1)
                    sbernice.ovladani(radek.decode("utf-8"))
            sbernice.casy()
    finally:
        for cesta in (port, fifo):
            if os.path.lexists(cesta):
                os.remove(cesta)


if __name__ == "__main__":
    main()
