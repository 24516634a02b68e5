#!/usr/bin/env python3
"""Stand-in for an Arduino board on a serial line (one end of a socat pseudo-terminal pair).

It answers as the board does: its bootloader speaks the STK500 protocol that avrdude's
"arduino" programmer uses, and keeps what is uploaded (written to --flash as raw bytes); its
stepper sketch takes lines "m1,m2,m3,m4,speed,acceleration,run,reset", moves each motor to its
step count, and reports the motors that finished as a bitmask line.

usage: board.py DEVICE [--flash FILE]
"""
import argparse, os, time

SYNC, OK, EOP = 0x14, 0x10, 0x20
SIGNATURE = bytes.fromhex('1e950f')  # an ATmega328P's
ARGS = {0x30: 0, 0x41: 1, 0x42: 20, 0x45: 5, 0x50: 0, 0x51: 0, 0x52: 0, 0x55: 2, 0x56: 4, 0x75: 0}


class Board:
    def __init__(self, fd, flash):
        self.fd, self.flash_file = fd, flash
        self.flash = bytearray(b'\xff' * 256 * 1024)
        self.address = 0
        self.positions = [0, 0, 0, 0]

    def read(self, n):
        data = b''
        while len(data) < n:
            data += os.read(self.fd, n - len(data))
        return data

    def reply(self, payload=b''):
        os.write(self.fd, bytes([SYNC]) + payload + bytes([OK]))

    def stk500(self, command):
        """One bootloader command, after its first byte."""
        if command == 0x64:  # program page: size, memory type, data
            size = int.from_bytes(self.read(2), 'big')
            memtype = self.read(1)
            data = self.read(size)
            self.read(1)
            if memtype == b'F':
                self.flash[self.address:self.address + size] = data
                if self.flash_file:
                    with open(self.flash_file, 'wb') as f:
                        f.write(self.flash.rstrip(b'\xff'))
            return self.reply()
        if command == 0x74:  # read page
            size = int.from_bytes(self.read(2), 'big')
            memtype = self.read(1)
            self.read(1)
            memory = self.flash if memtype == b'F' else bytearray(b'\xff' * 4096)
            return self.reply(bytes(memory[self.address:self.address + size]))
        args = self.read(ARGS[command])
        self.read(1)
        if command == 0x55:  # load a word address
            self.address = int.from_bytes(args, 'little') * 2
        if command == 0x41:  # parameters: hardware and software versions
            return self.reply(bytes([{0x80: 2, 0x81: 4, 0x82: 4}.get(args[0], 3)]))
        if command == 0x75:
            return self.reply(SIGNATURE)
        if command == 0x56:  # universal (fuses, erase)
            return self.reply(b'\x00')
        return self.reply()

    def stepper(self, line):
        """Moves every motor to its new step count and reports the finished ones."""
        fields = line.decode('ascii', 'replace').strip().split(',')
        if len(fields) < 8:
            return
        targets, run = [int(v) for v in fields[:4]], int(fields[6])
        done = 0
        for i in range(4):
            if run and targets[i] != self.positions[i]:
                self.positions[i] = targets[i]
                done |= 1 << i
        if done:
            time.sleep(0.02)
            os.write(self.fd, b'%d\r\n' % done)

    def serve(self):
        line = b''
        while True:
            b = self.read(1)[0]
            if not line and (b in ARGS or b in (0x64, 0x74)):
                if b == 0x30:  # GET_SYNC is '0' then ' ': a stepper line would go on with ','
                    nxt = self.read(1)[0]
                    if nxt == EOP:
                        self.reply()
                    else:
                        line = bytes([b, nxt])
                    continue
                self.stk500(b)
                continue
            if b == ord('\n'):
                self.stepper(line)
                line = b''
            else:
                line += bytes([b])


def main():
    p = argparse.ArgumentParser()
    p.add_argument('device')
    p.add_argument('--flash')
    a = p.parse_args()
    Board(os.open(a.device, os.O_RDWR | os.O_NOCTTY), a.flash).serve()


if __name__ == '__main__':
    main()
