# SQL Server yedeği (stand-in): projenin bağlantı denemesini (SqlServerProvider.TestAsync) denemek için küçük bir TDS 7.4
# sunucusu. Gerçek bir veritabanı değildir: yalnız oturum açmayı (SQL kimliği, istenirse TLS 1.2) ve "select @@version" sorgusunu
# bilir. Kullanım: python3 stubs/sqlserver.py <kapı> <kullanıcı> <parola> <veritabanı>  (kapı 0: boş bir kapı seçilir)
import os, socket, ssl, struct, subprocess, sys, tempfile, threading

port, user, password, database = int(sys.argv[1]), *sys.argv[2:5]
folder = tempfile.mkdtemp()
cert, key = os.path.join(folder, 'c.pem'), os.path.join(folder, 'k.pem')
subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-subj', '/CN=localhost',
                '-keyout', key, '-out', cert], check=True, capture_output=True)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.minimum_version = context.maximum_version = ssl.TLSVersion.TLSv1_2
context.load_cert_chain(cert, key)
version = f'Barkodlu SQL Server yedeği (Python {sys.version.split()[0]})'


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def token(kind, body):  # uzunluğu önde olan belirteç
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def error(number, message):
    return token(0xAA, struct.pack('<iBBH', number, 1, 14, len(message)) + message.encode('utf-16-le')
                 + b_varchar('yedek') + b_varchar('') + struct.pack('<i', 1))


def done(status, rows=0):
    return b'\xfd' + struct.pack('<HHQ', status, 0, rows)


class Connection:
    def __init__(self, sock):
        self.sock, self.tls, self.buffer = sock, None, b''

    def receive(self):
        data = self.sock.recv(65536)
        if not data:
            raise EOFError
        return data

    def read(self, count):
        while len(self.buffer) < count:
            if not self.tls:
                self.buffer += self.receive()
                continue
            try:
                data = self.tls.read(65536)
                if not data:
                    raise EOFError
                self.buffer += data
            except ssl.SSLWantReadError:
                self.incoming.write(self.receive())
        data, self.buffer = self.buffer[:count], self.buffer[count:]
        return data

    def message(self):  # birden çok paketten oluşabilir; son paketin durumu 0x01
        data = b''
        while True:
            kind, status, length = struct.unpack('>BBH4x', self.read(8))
            data += self.read(length - 8)
            if status & 1:
                return kind, data

    def send(self, kind, payload):
        data = struct.pack('>BBHHBB', kind, 1, 8 + len(payload), 0, 1, 0) + payload
        if self.tls:
            self.tls.write(data)
            data = self.outgoing.read()
        self.sock.sendall(data)

    def start_tls(self):  # el sıkışma PRELOGIN (0x12) paketleri içinde; sonra TLS kayıtları doğrudan yuvada
        self.incoming, self.outgoing = ssl.MemoryBIO(), ssl.MemoryBIO()
        tls = context.wrap_bio(self.incoming, self.outgoing, server_side=True)
        while True:
            try:
                tls.do_handshake()
                finished = True
            except ssl.SSLWantReadError:
                finished = False
            if self.outgoing.pending:
                self.send(0x12, self.outgoing.read())
            if finished:
                self.tls = tls
                return
            self.incoming.write(self.message()[1])


def serve(sock):
    connection = Connection(sock)
    try:
        with sock:
            _, data = connection.message()
            i = 0
            while data[i] not in (1, 0xFF):  # ENCRYPTION seçeneğini bul
                i += 5
            encrypt = data[i] == 1 and data[struct.unpack_from('>H', data, i + 1)[0]] in (1, 3)
            connection.send(4, struct.pack('>BHHBHHBHHB', 0, 16, 6, 1, 22, 1, 4, 23, 1, 0xFF)
                            + bytes([16, 0, 0, 0, 0, 0, 1 if encrypt else 2, 0]))  # sürüm, şifreleme, MARS = 0
            if encrypt:
                connection.start_tls()
            _, login = connection.message()

            def field(offset):
                start, length = struct.unpack_from('<HH', login, offset)
                return login[start:start + 2 * length]

            secret = bytes(((b ^ 0xA5) << 4 & 0xF0) | (b ^ 0xA5) >> 4 for b in field(44)).decode('utf-16-le')
            name, catalog = field(40).decode('utf-16-le'), field(68).decode('utf-16-le')
            known = (name, secret) == (user, password)
            if not known or catalog not in ('', 'master', database):
                reply = error(4060, f'Cannot open database "{catalog}".') if known else b''
                connection.send(4, reply + error(18456, f"Login failed for user '{name}'.") + done(2))
                return
            connection.send(4, token(0xAD, b'\x01\x74\x00\x00\x04' + b_varchar('Barkodlu yedek') + bytes([16, 0, 0, 1]))
                            + done(0))
            while True:
                kind, batch = connection.message()
                sql = batch[struct.unpack_from('<I', batch)[0]:].decode('utf-16-le', 'replace') if kind == 1 else ''
                if sql.strip().lower() != 'select @@version':
                    connection.send(4, error(156, 'Yalnız "select @@version" bilinir.') + done(2))
                    continue
                text = version.encode('utf-16-le')
                connection.send(4, b'\x81' + struct.pack('<HIH', 1, 0, 1) + b'\xe7' + struct.pack('<H', 8000)
                                + b'\x09\x04\xd0\x00\x34' + b_varchar('') + b'\xd1' + struct.pack('<H', len(text)) + text
                                + done(0x10, 1))
    except (EOFError, OSError):
        pass


server = socket.create_server(('127.0.0.1', port))
print(server.getsockname()[1], flush=True)
while True:
    threading.Thread(target=serve, args=(server.accept()[0],), daemon=True).start()
