/*
 * Stand-in for SQL Server: the part of TDS 7.4 (written from the MS-TDS documentation) that
 * System.Data.SqlClient uses to log in and call stored procedures by RPC. Pre-login answers that
 * encryption is not supported; LOGIN7 names the database the connection works in; each RPC is
 * handed to Procedures and answered with its result set, its output parameters and the row count.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

sealed record RpcParam(string Name, bool Output, byte Type, object? Value);

sealed class TdsServer(Procedures procedures)
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public async Task RunAsync(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            string database = "master";
            try
            {
                while (ReadMessage(stream) is var (type, message) && message != null)
                {
                    switch (type)
                    {
                        case 0x12: Send(stream, PreLoginReply()); break;
                        // Any login name and password are accepted here. SQL Server checks them
                        // and answers a failed login with error 18456.
                        case 0x10: database = LoginDatabase(message) ?? database; Send(stream, LoginReply()); break;
                        case 0x03: Send(stream, RpcReply(database, message)); break;
                        case 0x06: Send(stream, Tokens(w => Done(w, 0xFD, 0x20, 0))); break;
                        // SQL batches and transaction-manager requests get error 40000 here, where
                        // SQL Server would run them.
                        default: Send(stream, Tokens(w => Error(w, 40000, "Only stored procedure calls are served."))); break;
                    }
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.WriteLine($"SQL Server stand-in: connection dropped: {e.Message}"); }
        }
    }

    // A message is one or more packets; the last has status bit 0x01 (end of message).
    static (byte Type, byte[]? Message) ReadMessage(Stream stream)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadAll(stream, header)) return (0, null);
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadAll(stream, body)) return (0, null);
            message.Write(body);
            if ((header[1] & 0x01) != 0) return (header[0], message.ToArray());
        }
    }

    static bool ReadAll(Stream stream, byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    static void Send(Stream stream, byte[] message)
    {
        byte id = 1;
        int offset = 0;
        do
        {
            int length = Math.Min(PacketSize - 8, message.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + length == message.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = id++;
            Array.Copy(message, offset, packet, 8, length);
            stream.Write(packet);
            offset += length;
        } while (offset < message.Length);
    }

    static byte[] PreLoginReply()
    {
        // Option table (token, offset, length) for VERSION, ENCRYPTION, INSTOPT, MARS, then the data.
        byte[] data = { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 };
        (byte Token, int Offset, int Length)[] options = { (0, 0, 6), (1, 6, 1), (2, 7, 1), (4, 8, 1) };
        var reply = new byte[options.Length * 5 + 1 + data.Length];
        int tableLength = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            reply[i * 5] = options[i].Token;
            BinaryPrimitives.WriteUInt16BigEndian(reply.AsSpan(i * 5 + 1), (ushort)(tableLength + options[i].Offset));
            BinaryPrimitives.WriteUInt16BigEndian(reply.AsSpan(i * 5 + 3), (ushort)options[i].Length);
        }
        reply[tableLength - 1] = 0xFF;
        data.CopyTo(reply, tableLength);
        return reply;
    }

    // LOGIN7 keeps the database name's offset and length (in characters) at bytes 68 and 70.
    static string? LoginDatabase(byte[] login)
    {
        int offset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(68));
        int length = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(70));
        return length == 0 ? null : Encoding.Unicode.GetString(login, offset, length * 2);
    }

    static byte[] LoginReply() => Tokens(w =>
    {
        // Only the collation ENVCHANGE is sent. SQL Server also reports the database, language and
        // packet size, so here the packet size stays 4096 whatever size the client asked for.
        w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7);   // ENVCHANGE: collation
        w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
        const string program = "SQL Server stand-in";
        w.Write((byte)0xAD); w.Write((ushort)(10 + program.Length * 2));   // LOGINACK
        w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(w, program); w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Done(w, 0xFD, 0, 0);
    });

    byte[] RpcReply(string database, byte[] message)
    {
        var r = new BinaryReader(new MemoryStream(message));
        r.BaseStream.Position = r.ReadUInt32();   // ALL_HEADERS
        int nameLength = r.ReadUInt16();
        // A call by procedure id, as SqlClient makes for sp_executesql, becomes a name such as #10
        // and finds no procedure, where SQL Server runs the system procedure.
        string name = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();   // option flags
        var parameters = new List<RpcParam>();
        while (r.BaseStream.Position < message.Length)
        {
            string paramName = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            bool output = (r.ReadByte() & 0x01) != 0;
            byte type = r.ReadByte();
            parameters.Add(new RpcParam(paramName, output, type, ReadValue(r, type)));
        }

        ProcResult? result = procedures.Call(database, name, parameters);
        if (result == null)
            return Tokens(w => Error(w, 2812, $"Could not find stored procedure '{name}'."));
        return Tokens(w =>
        {
            if (result.Columns != null)
            {
                w.Write((byte)0x81); w.Write((ushort)result.Columns.Length);   // COLMETADATA
                foreach (var (column, type) in result.Columns)
                {
                    w.Write(0u); w.Write((ushort)0x0001); TypeInfo(w, type); BVarChar(w, column);
                }
                foreach (var row in result.Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++) Value(w, result.Columns[i].Type, row[i]);
                }
                Done(w, 0xFF, 0x11, result.Rows.Count);
            }
            for (int i = 0; i < parameters.Count; i++)
            {
                if (!parameters[i].Output) continue;
                var p = parameters[i];
                w.Write((byte)0xAC); w.Write((ushort)i); BVarChar(w, p.Name);   // RETURNVALUE
                w.Write((byte)0x01); w.Write(0u); w.Write((ushort)0);
                TypeInfo(w, p.Type); Value(w, p.Type, result.Outputs.GetValueOrDefault(p.Name));
            }
            // No RETURNSTATUS token goes before this DONEPROC, while SQL Server sends the
            // procedure's return status there.
            Done(w, 0xFE, (ushort)(result.RowCount.HasValue ? 0x10 : 0), result.RowCount ?? 0);
        });
    }

    static object? ReadValue(BinaryReader r, byte type)
    {
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:   // INTN, BITN, FLTN, DATETIMN
            {
                r.ReadByte();
                var b = r.ReadBytes(r.ReadByte());
                if (b.Length == 0) return null;
                return type switch
                {
                    0x68 => b[0] != 0,
                    0x6D => b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x6F => b.Length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10 / 3.0),
                    _ => b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => (object)BitConverter.ToInt64(b) },
                };
            }
            case 0x6A: case 0x6C:   // DECIMALN, NUMERICN: sign byte, then the unsigned integer
            {
                r.ReadByte(); r.ReadByte();
                int scale = r.ReadByte();
                int length = r.ReadByte();
                if (length == 0) return null;
                bool positive = r.ReadByte() == 1;
                var value = (decimal)new BigInteger(r.ReadBytes(length - 1), isUnsigned: true) / (decimal)Math.Pow(10, scale);
                return positive ? value : -value;
            }
            case 0x28:   // DATE: days since 0001-01-01 in three bytes
            {
                var b = r.ReadBytes(r.ReadByte());
                return b.Length == 0 ? null : DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:   // (N)VARCHAR, (N)CHAR, (VAR)BINARY
            {
                int maxLength = r.ReadUInt16();
                if (type != 0xA5 && type != 0xAD) r.ReadBytes(5);
                byte[]? bytes = maxLength == 0xFFFF ? ReadPlp(r) : ReadShortLength(r);
                if (bytes == null) return null;
                return type switch
                {
                    0xE7 or 0xEF => Encoding.Unicode.GetString(bytes),
                    0xA7 or 0xAF => Encoding.Latin1.GetString(bytes),
                    _ => bytes,
                };
            }
            default:
                // Any other type, such as uniqueidentifier, datetime2 or a table-valued parameter,
                // throws here and the connection is dropped, where SQL Server accepts them.
                throw new NotSupportedException($"TDS type 0x{type:X2}");
        }
    }

    static byte[]? ReadShortLength(BinaryReader r)
    {
        int length = r.ReadUInt16();
        return length == 0xFFFF ? null : r.ReadBytes(length);
    }

    static byte[]? ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var bytes = new MemoryStream();
        for (uint chunk; (chunk = r.ReadUInt32()) != 0;) bytes.Write(r.ReadBytes((int)chunk));
        return bytes.ToArray();
    }

    // Values go back as BIGINT (INTN 8), BIT (BITN) or, for every string, NVARCHAR(MAX).
    static void TypeInfo(BinaryWriter w, byte type)
    {
        // SQL Server answers each output parameter with the type the procedure declares, not one
        // of these three.
        switch (type)
        {
            case 0x26: w.Write((byte)0x26); w.Write((byte)8); break;
            case 0x68: w.Write((byte)0x68); w.Write((byte)1); break;
            default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
        }
    }

    static void Value(BinaryWriter w, byte type, object? value)
    {
        switch (type)
        {
            case 0x26:
                if (value == null) { w.Write((byte)0); break; }
                w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
            case 0x68:
                if (value == null) { w.Write((byte)0); break; }
                w.Write((byte)1); w.Write(Convert.ToBoolean(value)); break;
            default:
                if (value == null) { w.Write(ulong.MaxValue); break; }
                var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value)!);
                w.Write((ulong)bytes.Length);
                if (bytes.Length > 0) { w.Write((uint)bytes.Length); w.Write(bytes); }
                w.Write(0u);
                break;
        }
    }

    static void Error(BinaryWriter w, int number, string text)
    {
        var body = new MemoryStream();
        var b = new BinaryWriter(body);
        b.Write(number); b.Write((byte)1); b.Write((byte)16);
        b.Write((ushort)text.Length); b.Write(Encoding.Unicode.GetBytes(text));
        BVarChar(b, "stand-in"); BVarChar(b, ""); b.Write(1);
        w.Write((byte)0xAA); w.Write((ushort)body.Length); w.Write(body.ToArray());
        Done(w, 0xFE, 0x02, 0);
    }

    static void Done(BinaryWriter w, byte token, ushort status, long rowCount)
    {
        w.Write(token); w.Write(status); w.Write((ushort)0); w.Write(rowCount);
    }

    static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length); w.Write(Encoding.Unicode.GetBytes(text));
    }

    static byte[] Tokens(Action<BinaryWriter> write)
    {
        var body = new MemoryStream();
        write(new BinaryWriter(body));
        return body.ToArray();
    }
}
