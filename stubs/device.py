#!/usr/bin/env python3
"""Stand-in for the device (a charging point) that MelroNo talks to over a serial port.

It opens a pseudo-terminal, links its other end at --port and speaks the device's
file mode: ESC, the ACK login with the admin password, the menu, an XMODEM import
("1"), the default parameter file ("2") and the XMODEM exports ("3" to "7") of the
files in --folder. Each byte takes the line's time at the baud rate set on the port.
"""
import argparse
import os
import pty
import sys
import select
import signal
import termios
import time
import tty

SOH, EOT, ACK, LF, CR, NAK, CAN, ESC = 0x01, 0x04, 0x06, 0x0A, 0x0D, 0x15, 0x18, 0x1B
MENU = ['Press "1" to import file', 'Press "2" to create default para', 'Press "3" to export APN list',
        'Press "4" to export default para', 'Press "5" to export offline data',
        'Press "6" to export WIFI SSID list', 'Press "7" to export RFID list']
EXPORTS = {'3': ('apn.txt', 'No APN file'), '4': ('default.txt', 'No default file'),
           '5': ('offline.txt', 'No offline data'), '6': ('ssid.txt', 'No WIFI SSID file'),
           '7': ('rfid.txt', 'No RFID list file')}
DEFAULT_PARA = b'charger_id=0001\r\nmax_current=32\r\nserver_port=8080\r\nlanguage=en\r\n'
TEXT = set(range(0x20, 0x7F)) | {0x09, CR, LF}
BAUDS = {getattr(termios, 'B%d' % b): b for b in (4800, 9600, 19200, 38400, 115200)}


class Device:
    def __init__(self, fd, folder, password):
        self.fd = fd
        self.folder = folder
        self.password = password
        self.pending = bytearray()

    def line_time(self, count):
        time.sleep(count * 10.0 / BAUDS.get(termios.tcgetattr(self.fd)[5], 115200))

    def send(self, data):
        for i in range(0, len(data), 32):
            os.write(self.fd, data[i:i + 32])
            self.line_time(len(data[i:i + 32]))

    def say(self, text):
        self.send(text.encode() + b'\r\n')

    def read(self, timeout=None):
        """The next byte received, or None when none came within timeout seconds."""
        if not self.pending:
            if not select.select([self.fd], [], [], timeout)[0]:
                return None
            data = os.read(self.fd, 4096)
            self.line_time(len(data))
            self.pending += data
        return self.pending.pop(0)

    def run(self):
        mode, line = 'normal', ''
        while True:
            b = self.read()
            if b == ESC:
                if mode == 'file':
                    self.say('Device in normal mode')
                mode = 'normal'
            elif mode == 'normal' and b == ACK:
                self.say('Please input password')
                mode, line = 'password', ''
            elif mode == 'password' and b in (CR, LF) and line:
                if line == self.password:
                    self.say('Device in file mode')
                    self.menu()
                    mode = 'file'
                else:
                    self.say('Password error')
                    self.say('Device in normal mode')
                    mode = 'normal'
            elif mode == 'password' and 0x20 <= b < 0x7F:
                line += chr(b)
            elif mode == 'file' and chr(b) in '1234567':
                mode = self.command(chr(b))
                if mode == 'file':
                    self.menu()

    def menu(self):
        for text in MENU:
            self.say(text)

    def command(self, key):
        if key == '1':
            return self.receive()
        if key == '2':
            with open(os.path.join(self.folder, 'default.txt'), 'wb') as f:
                f.write(DEFAULT_PARA)
            self.say('File saved')
        else:
            self.export(*EXPORTS[key])
        return 'file'

    def receive(self):
        self.say('Pls import file')
        data, block, timeouts = bytearray(), 1, 0
        while True:
            b = self.read(1)
            if b is None:
                timeouts += 1
                if timeouts == 10:
                    return 'file'
                self.send(bytes([NAK]))
                continue
            timeouts = 0
            if b == CAN:
                return 'file'
            if b == EOT:
                self.send(bytes([ACK]))
                break
            if b != SOH:
                continue
            rest = bytearray()
            while len(rest) < 131:
                b = self.read(1)
                if b is None:
                    break
                rest.append(b)
            if len(rest) < 131 or rest[0] != 255 - rest[1] or sum(rest[2:130]) & 0xFF != rest[130]:
                self.send(bytes([NAK]))
                continue
            if rest[0] == block & 0xFF:
                data += rest[2:130]
                block += 1
            self.send(bytes([ACK]))
        data = data.rstrip(b'\x1a')
        with open(os.path.join(self.folder, 'imported'), 'wb') as f:
            f.write(data)
        self.say('File received')
        if any(c not in TEXT for c in data):
            self.say('Dvc rst')
            return 'normal'
        return 'file'

    def export(self, name, missing):
        path = os.path.join(self.folder, name)
        if not os.path.exists(path):
            self.say(missing)
            return
        with open(path, 'rb') as f:
            data = f.read()
        self.say('File size:%d' % len(data))
        self.say('Pls receive file')
        if not self.answer(NAK):
            return
        i = 0
        while i * 128 < len(data):
            chunk = data[i * 128:i * 128 + 128].ljust(128, b'\x1a')
            n = (i + 1) & 0xFF
            self.send(bytes([SOH, n, 255 - n]) + chunk + bytes([sum(chunk) & 0xFF]))
            b = self.answer(ACK, NAK)
            if b is None:
                return
            if b == ACK:
                i += 1
        self.send(bytes([EOT]))
        self.answer(ACK)

    def answer(self, *wanted):
        """Waits for one of the wanted bytes; None on CAN or after ten seconds of silence."""
        while True:
            b = self.read(10)
            if b is None or b == CAN:
                return None
            if b in wanted:
                return b


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', default='/dev/ttyACM0')
    parser.add_argument('--folder', default='.')
    parser.add_argument('--password', default='0123456789')
    args = parser.parse_args()
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        Device(master, args.folder, args.password).run()
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.port)


if __name__ == '__main__':
    main()
