// Stand-in for SQL Server (it can't run here): a TDS 7.x listener on 127.0.0.1 that speaks what
// the SqlClient shipped with Mono sends (PRELOGIN without encryption, LOGIN7 in clear, SQL
// batches, RPC sp_executesql) and answers each statement from Instance's data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Reply = 0x04;
        const int PacketSize = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly TcpListener listener;
        readonly Instance instance;

        public TdsServer(int port, string dataFile)
        {
            instance = Instance.Load(dataFile);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            string database = null;
            uint tdsVersion = 0x74000004;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        // An attention is acknowledged at once with DONE_ATTN, since each
                        // statement is answered in full before the next message is read; other
                        // message types get an error and the connection stays open.
                        if (type == PreLogin) Send(stream, PreLoginAnswer());
                        else if (type == Login7) Send(stream, LoginAnswer(message, ref database, ref tdsVersion));
                        else if (type == SqlBatch) Send(stream, Execute(ReadBatch(message), new Dictionary<string, object>(), database));
                        else if (type == Rpc) Send(stream, ExecuteRpc(message, database));
                        else if (type == Attention) Send(stream, Done(0x0020, 0));
                        else Send(stream, Error(16, "The stand-in does not take TDS messages of type " + type, 0));
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(stream, header, 8)) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadFully(stream, body, body.Length)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        static void Send(Stream stream, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + chunk == message.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(message, offset, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < message.Length);
            stream.Flush();
        }

        static byte[] PreLoginAnswer()
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then their data.
            byte[][] data = { new byte[] { 10, 50, 0x06, 0x40, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            MemoryStream answer = new MemoryStream();
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                answer.WriteByte((byte)i);
                answer.WriteByte((byte)(offset >> 8));
                answer.WriteByte((byte)offset);
                answer.WriteByte(0);
                answer.WriteByte((byte)data[i].Length);
                offset += data[i].Length;
            }
            answer.WriteByte(0xFF);
            foreach (byte[] option in data) answer.Write(option, 0, option.Length);
            return answer.ToArray();
        }

        /// <summary>
        /// Any SQL login is accepted. The database it names becomes the session's database; one the
        /// data file lacks is refused as SQL Server refuses it.
        /// </summary>
        byte[] LoginAnswer(byte[] login, ref string database, ref uint tdsVersion)
        {
            // The reply echoes whatever TDS version the client's LOGIN7 names, where SQL Server
            // answers with the version it agrees to.
            tdsVersion = BitConverter.ToUInt32(login, 4);
            string requested = LoginString(login, 68);
            if (requested.Length == 0) requested = "master";
            if (instance.Database(requested) == null)
                return Error(4060, "Cannot open database \"" + requested + "\" requested by the login. The login failed.", 11);
            database = instance.Database(requested).Attribute("name").Value;

            TokenWriter w = new TokenWriter();
            w.EnvChange(1, database, "master");
            w.Byte(0xE3); w.UShort(1 + 1 + Collation.Length + 1); w.Byte(7); w.Byte((byte)Collation.Length); w.Bytes(Collation); w.Byte(0);
            byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            w.Byte(0xAD); w.UShort(1 + 4 + 1 + name.Length + 4); w.Byte(1);
            w.Byte((byte)(tdsVersion >> 24)); w.Byte((byte)(tdsVersion >> 16)); w.Byte((byte)(tdsVersion >> 8)); w.Byte((byte)tdsVersion);
            w.Byte((byte)(name.Length / 2)); w.Bytes(name); w.Bytes(new byte[] { 10, 50, 0x06, 0x40 });
            // The packet size is fixed at 4096 whatever size LOGIN7 asks for, where SQL Server
            // confirms the size it negotiates.
            w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            w.Done(0x0000, 0);
            return w.ToArray();
        }

        static string LoginString(byte[] login, int position)
        {
            int offset = BitConverter.ToUInt16(login, position), length = BitConverter.ToUInt16(login, position + 2);
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        static string ReadBatch(byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            return Encoding.Unicode.GetString(message, headers, message.Length - headers);
        }

        byte[] ExecuteRpc(byte[] message, string database)
        {
            int p = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, p); p += 2;
            bool executeSql;
            if (nameLength == 0xFFFF) { executeSql = BitConverter.ToUInt16(message, p) == 10; p += 2; }
            else { executeSql = Encoding.Unicode.GetString(message, p, nameLength * 2).EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase); p += nameLength * 2; }
            if (!executeSql) return Error(2812, "The stand-in runs no stored procedure but sp_executesql.", 16);
            p += 2;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (p < message.Length)
            {
                int length = message[p++];
                string name = Encoding.Unicode.GetString(message, p, length * 2); p += length * 2;
                // The parameter's status byte is skipped, so output parameters are taken as plain
                // input.
                p++;
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue(message, ref p)));
            }
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // Parameters from the third on become the statement's values, keyed without @ and
            // case-insensitively; the declaration list in the second is never checked against
            // them, where SQL Server rejects a mismatch.
            for (int i = 2; i < parameters.Count; i++) values[parameters[i].Key.TrimStart('@')] = parameters[i].Value;
            return Execute((string)parameters[0].Value, values, database);
        }

        static object ReadValue(byte[] m, ref int p)
        {
            byte type = m[p++];
            if (type == 0x26 || type == 0x68 || type == 0x6D || type == 0x6F)
            {
                p++;
                int length = m[p++];
                int start = p;
                p += length;
                if (length == 0) return null;
                if (type == 0x68) return m[start] != 0;
                if (type == 0x6D) return BitConverter.ToDouble(m, start);
                if (type == 0x6F) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, start)).AddMilliseconds(BitConverter.ToUInt32(m, start + 4) * 10 / 3.0);
                return length == 1 ? m[start] : length == 2 ? BitConverter.ToInt16(m, start) : length == 4 ? BitConverter.ToInt32(m, start) : (object)BitConverter.ToInt64(m, start);
            }
            if (type == 0xE7 || type == 0xA7 || type == 0xEF || type == 0xAF)
            {
                int maxLength = BitConverter.ToUInt16(m, p); p += 2 + 5;
                Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Default;
                if (maxLength != 0xFFFF)
                {
                    int length = BitConverter.ToUInt16(m, p); p += 2;
                    if (length == 0xFFFF) return null;
                    p += length;
                    return encoding.GetString(m, p - length, length);
                }
                // Partly length-prefixed: the total, then chunks up to one of length 0.
                ulong total = BitConverter.ToUInt64(m, p); p += 8;
                if (total == ulong.MaxValue) return null;
                MemoryStream text = new MemoryStream();
                int chunk;
                while ((chunk = BitConverter.ToInt32(m, p)) != 0) { p += 4; text.Write(m, p, chunk); p += chunk; }
                p += 4;
                return encoding.GetString(text.ToArray());
            }
            throw new NotSupportedException("The stand-in reads no parameter of TDS type 0x" + type.ToString("X2"));
        }

        byte[] Execute(string statement, Dictionary<string, object> parameters, string database)
        {
            Result result;
            try
            {
                result = instance.Execute(statement, parameters, database);
            }
            catch (Exception ex)
            {
                // Every failure, whatever its cause, is reported as error 208 with severity 16,
                // whereas SQL Server's error number names the actual failure.
                return Error(208, ex.Message, 16);
            }
            TokenWriter w = new TokenWriter();
            w.Byte(0x81); w.UShort(result.Columns.Count);
            foreach (Column column in result.Columns)
            {
                // Every column is declared with user type 0 and as nullable, and every NVarChar
                // column with 8000 bytes, whatever SQL Server would describe for the real column.
                w.Bytes(new byte[4]); w.UShort(0x0001);
                w.Byte(column.TdsType);
                if (column.Type == SqlType.NVarChar) { w.UShort(8000); w.Bytes(Collation); }
                else w.Byte(column.Size);
                byte[] name = Encoding.Unicode.GetBytes(column.Name);
                w.Byte((byte)(name.Length / 2)); w.Bytes(name);
            }
            foreach (object[] row in result.Rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < row.Length; i++) w.Value(result.Columns[i], row[i]);
            }
            // DONE always carries the row count with the fixed current-command value 0xC1.
            w.Done(0x0010, result.Rows.Count);
            return w.ToArray();
        }

        static byte[] Error(int number, string text, byte severity)
        {
            TokenWriter w = new TokenWriter();
            byte[] message = Encoding.Unicode.GetBytes(text), server = Encoding.Unicode.GetBytes("STANDIN");
            w.Byte(0xAA); w.UShort(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + 4);
            w.Int(number); w.Byte(1); w.Byte(severity);
            w.UShort(message.Length / 2); w.Bytes(message);
            w.Byte((byte)(server.Length / 2)); w.Bytes(server);
            w.Byte(0); w.Int(1);
            w.Done(0x0002, 0);
            return w.ToArray();
        }

        static byte[] Done(ushort status, long rows)
        {
            TokenWriter w = new TokenWriter();
            w.Done(status, rows);
            return w.ToArray();
        }

        class TokenWriter
        {
            readonly MemoryStream stream = new MemoryStream();
            readonly BinaryWriter writer;

            public TokenWriter() { writer = new BinaryWriter(stream); }

            public void Byte(byte value) { writer.Write(value); }
            public void Bytes(byte[] value) { writer.Write(value); }
            public void UShort(int value) { writer.Write((ushort)value); }
            public void Int(int value) { writer.Write(value); }

            public void EnvChange(byte type, string newValue, string oldValue)
            {
                byte[] n = Encoding.Unicode.GetBytes(newValue), o = Encoding.Unicode.GetBytes(oldValue);
                Byte(0xE3); UShort(1 + 1 + n.Length + 1 + o.Length); Byte(type);
                Byte((byte)(n.Length / 2)); Bytes(n); Byte((byte)(o.Length / 2)); Bytes(o);
            }

            public void Done(ushort status, long rows)
            {
                Byte(0xFD); UShort(status); UShort(0xC1); writer.Write(rows);
            }

            public void Value(Column column, object value)
            {
                if (column.Type == SqlType.NVarChar)
                {
                    if (value == null) { UShort(0xFFFF); return; }
                    byte[] text = Encoding.Unicode.GetBytes((string)value);
                    UShort(text.Length); Bytes(text);
                    return;
                }
                if (value == null) { Byte(0); return; }
                Byte(column.Size);
                switch (column.Type)
                {
                    case SqlType.TinyInt: writer.Write((byte)value); break;
                    case SqlType.SmallInt: writer.Write((short)value); break;
                    case SqlType.Int: writer.Write((int)value); break;
                    case SqlType.BigInt: writer.Write((long)value); break;
                    case SqlType.Bit: writer.Write((bool)value); break;
                    case SqlType.Float: writer.Write((double)value); break;
                    case SqlType.DateTime:
                        TimeSpan since = (DateTime)value - new DateTime(1900, 1, 1);
                        writer.Write((int)Math.Floor(since.TotalDays));
                        writer.Write((uint)Math.Round((since - TimeSpan.FromDays(Math.Floor(since.TotalDays))).TotalMilliseconds * 0.3));
                        break;
                }
            }

            public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
        }
    }
}
