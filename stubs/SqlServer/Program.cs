// Stand-in for SQL Server: listens on 127.0.0.1 (port from the command line), speaks as much TDS as
// Mono's SqlClient needs (PRELOGIN, LOGIN7, SQL batches and sp_executesql RPCs) and runs each
// statement on an in-memory SQLite database, made at start from Schema.sql and SampleData.sql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        private const int MaxPacket = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly SqliteConnection Database = new SqliteConnection("Data Source=:memory:");

        public static void Main(string[] args)
        {
            Database.Open();
            foreach (var file in new[] { "Schema.sql", "SampleData.sql" })
            {
                using (var command = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)), Database))
                {
                    command.ExecuteNonQuery();
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    var reply = new BinaryWriter(new MemoryStream());
                    var request = new BinaryReader(new MemoryStream(message));
                    switch (type)
                    {
                        case 0x12: PreLogin(reply); break;
                        // Any LOGIN7 gets a login acknowledgement without its user name or
                        // password being read, whereas SQL Server checks the credentials and
                        // answers a bad login with an error.
                        case 0x10: LoginAck(reply); break;
                        case 0x01: SkipHeaders(request); Execute(reply, Encoding.Unicode.GetString(request.ReadBytes(message.Length)), new Dictionary<string, object>()); break;
                        case 0x03: Rpc(reply, request); break;
                    }
                    Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header))
                {
                    return null;
                }
                type = header[0];
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, payload))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        private static void Send(Stream stream, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(MaxPacket - 8, message.Length - offset);
                bool last = offset + length == message.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 }, 0, 8);
                stream.Write(message, offset, length);
                offset += length;
            }
            while (offset < message.Length);
        }

        private static void PreLogin(BinaryWriter w)
        {
            // VERSION at offset 11, length 6; ENCRYPTION at offset 17, length 1: NOT_SUP.
            w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
        }

        private static void LoginAck(BinaryWriter w)
        {
            const string name = "SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
            w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, name);
            w.Write(new byte[] { 15, 0, 0, 0 });
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            Done(w, 0, 0);
        }

        private static void SkipHeaders(BinaryReader r)
        {
            r.ReadBytes(r.ReadInt32() - 4);
        }

        private static void Rpc(BinaryWriter w, BinaryReader r)
        {
            // Every RPC is handled as sp_executesql. The procedure is not read, the first value is
            // the statement, and the second, the parameter declarations, is dropped, so parameters
            // take the types of their sent values rather than the declared ones.
            SkipHeaders(r);
            // 0xFFFF and procedure id 10 (sp_executesql), then the option flags.
            r.ReadBytes(6);
            var values = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
            }
            var parameters = new Dictionary<string, object>();
            for (int i = 2; i < values.Count; i++)
            {
                parameters[values[i].Key] = values[i].Value;
            }
            Execute(w, (string)values[0].Value, parameters);
        }

        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                    r.ReadByte();
                    byte length = r.ReadByte();
                    if (length == 0) return DBNull.Value;
                    if (type == 0x68) return r.ReadByte() != 0;
                    return r.ReadInt32();
                case 0xE7: // NVARCHAR
                    r.ReadBytes(2 + Collation.Length);
                    ushort size = r.ReadUInt16();
                    return size == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(size));
                default:
                    // Only int, bit and nvarchar values are read and any other type throws,
                    // whereas SQL Server accepts all of its types.
                    throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
            }
        }

        private static void Execute(BinaryWriter w, string sql, Dictionary<string, object> parameters)
        {
            // The lock makes all connections' statements run one at a time, unlike SQL Server,
            // which runs them concurrently.
            lock (Database)
            {
                try
                {
                    // The text runs as SQLite SQL, not Transact-SQL, so syntax found only in T-SQL
                    // fails and comes back as an error token.
                    using (var command = new SqliteCommand(sql, Database))
                    {
                        foreach (var parameter in parameters)
                        {
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                        }
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.FieldCount == 0)
                            {
                                Done(w, 0x10, reader.RecordsAffected);
                                return;
                            }
                            var types = new Type[reader.FieldCount];
                            WriteColumns(w, reader, types);
                            long rows = 0;
                            for (; reader.Read(); rows++)
                            {
                                w.Write((byte)0xD1);
                                for (int i = 0; i < types.Length; i++)
                                {
                                    WriteValue(w, types[i], reader.GetValue(i));
                                }
                            }
                            Done(w, 0x10, rows);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    Error(w, e.Message);
                }
            }
        }

        private static void WriteColumns(BinaryWriter w, SqliteDataReader reader, Type[] types)
        {
            w.Write((byte)0x81);
            w.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                Type type = reader.GetFieldType(i);
                w.Write(0);
                w.Write((ushort)0x0001);
                if (type == typeof(bool))
                {
                    w.Write(new byte[] { 0x68, 1 });
                }
                else if (type == typeof(int))
                {
                    w.Write(new byte[] { 0x26, 4 });
                }
                else if (type == typeof(byte[]))
                {
                    w.Write(new byte[] { 0xA5, 0xFF, 0xFF });
                }
                else
                {
                    // Columns other than bool, int and byte[] are described as nvarchar and sent
                    // as text, whereas SQL Server reports each column's own type, such as
                    // datetime.
                    type = typeof(string);
                    w.Write(new byte[] { 0xE7, 0x40, 0x1F });
                    w.Write(Collation);
                }
                types[i] = type;
                WriteBVarChar(w, reader.GetName(i));
            }
        }

        private static void WriteValue(BinaryWriter w, Type type, object value)
        {
            bool isNull = value == null || value is DBNull;
            if (type == typeof(byte[]))
            {
                if (isNull)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }
                var data = (byte[])value;
                w.Write((ulong)data.Length);
                if (data.Length > 0)
                {
                    w.Write(data.Length);
                    w.Write(data);
                }
                w.Write(0);
            }
            else if (type == typeof(string))
            {
                byte[] text = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value));
                w.Write(isNull ? (ushort)0xFFFF : (ushort)text.Length);
                if (!isNull) w.Write(text);
            }
            else if (isNull)
            {
                w.Write((byte)0);
            }
            else if (type == typeof(bool))
            {
                w.Write(new byte[] { 1, (byte)(Convert.ToBoolean(value) ? 1 : 0) });
            }
            else
            {
                w.Write((byte)4);
                w.Write(Convert.ToInt32(value));
            }
        }

        private static void Error(BinaryWriter w, string message)
        {
            const string server = "stand-in";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(w, server);
            w.Write((byte)0);
            w.Write(1);
            Done(w, 0x02, 0);
        }

        private static void Done(BinaryWriter w, ushort status, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rows);
        }

        private static void WriteBVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
