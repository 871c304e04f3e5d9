// Stand-in for Microsoft SQL Server, which these machines don't have. It listens on 127.0.0.1:1433
// and answers the TDS 7.4 messages that System.Data.SqlClient sends, and only those: PRELOGIN,
// LOGIN7 (no password is checked) and SQL batches, each batch run on a SQLite file through
// Microsoft.Data.Sqlite. The reference is the public MS-TDS specification.
// Arguments: the SQLite file, then any .sql files to run on it first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Runs the given scripts on the SQLite file, then accepts connections on loopback port 1433,
    /// serving each on its own task with its own SQLite connection until the client disconnects.
    /// Each incoming message is rebuilt from its packets, and each reply is built whole in memory
    /// from tokens, then cut into packets no larger than the size the login asked for. Message
    /// types other than the three handled get no reply.
    /// </summary>
    static class Program
    {
        const byte BigInt = 0x26, Float = 0x6D, NVarChar = 0xE7;

        static string connectionString;

        static void Main(string[] args)
        {
            connectionString = new SqliteConnectionStringBuilder { DataSource = args[0] }.ToString();
            using (var db = new SqliteConnection(connectionString))
            {
                db.Open();
                foreach (string file in args.Skip(1))
                {
                    var command = db.CreateCommand();
                    command.CommandText = File.ReadAllText(file);
                    command.ExecuteNonQuery();
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:1433");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var db = new SqliteConnection(connectionString))
            {
                db.Open();
                int packetSize = 4096;
                try
                {
                    while (true)
                    {
                        var (type, message) = ReadMessage(stream);
                        if (type == 0x12) // PRELOGIN: VERSION, then ENCRYPTION "not supported", so no TLS
                            Send(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 }, packetSize);
                        else if (type == 0x10) // LOGIN7: its PacketSize field bounds every reply from here on
                        {
                            packetSize = BitConverter.ToInt32(message, 8);
                            Send(stream, Reply(w =>
                            {
                                Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(t, "SqlServer"); t.Write(new byte[] { 16, 0, 0, 0 }); });
                                Done(w, 0, 0);
                            }), packetSize);
                        }
                        else if (type == 0x01) // SQL batch: ALL_HEADERS, then the text in UTF-16
                        {
                            int skip = BitConverter.ToInt32(message, 0);
                            Send(stream, Reply(w => Run(w, db, Encoding.Unicode.GetString(message, skip, message.Length - skip))), packetSize);
                        }
                    }
                }
                catch (IOException)
                {
                    // The client closed the connection.
                }
            }
        }

        // Joins the packets of one message until the end-of-message status bit.
        static (byte, byte[]) ReadMessage(Stream stream)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload);
            } while ((header[1] & 0x01) == 0);
            return (header[0], message.ToArray());
        }

        static void Send(Stream stream, byte[] payload, int packetSize)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(packetSize - 8, payload.Length - offset);
                byte status = (byte)(offset + size == payload.Length ? 1 : 0);
                stream.Write(new byte[] { 0x04, status, (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packetId++, 0 });
                stream.Write(payload, offset, size);
                offset += size;
            } while (offset < payload.Length);
        }

        // Runs the batch and answers COLMETADATA and ROW tokens for a result, or an ERROR token
        // with SQLite's message, then DONE.
        static void Run(BinaryWriter w, SqliteConnection db, string sql)
        {
            var rows = new List<object[]>();
            byte[] types;
            int affected;
            try
            {
                var command = db.CreateCommand();
                command.CommandText = sql;
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
                affected = reader.RecordsAffected;
                types = new byte[reader.FieldCount];
                for (int i = 0; i < types.Length; i++)
                    types[i] = ColumnType(rows.Select(r => r[i]).Where(v => v is not DBNull).ToList(), reader.GetDataTypeName(i));
                if (types.Length > 0)
                {
                    w.Write((byte)0x81);
                    w.Write((ushort)types.Length);
                    for (int i = 0; i < types.Length; i++)
                    {
                        w.Write(0u);
                        w.Write((ushort)0x0001); // nullable
                        w.Write(types[i]);
                        if (types[i] == NVarChar)
                        {
                            w.Write((ushort)8000);
                            w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                        }
                        else
                            w.Write((byte)8);
                        BVarChar(w, reader.GetName(i));
                    }
                }
            }
            catch (SqliteException e)
            {
                Token(w, 0xAA, t =>
                {
                    // Every SQLite failure is sent as error 50000 with state 1 and class 16,
                    // unlike SQL Server, which gives each error its own number and severity.
                    t.Write(50000);
                    t.Write((byte)1);
                    t.Write((byte)16);
                    t.Write((ushort)e.Message.Length);
                    t.Write(Encoding.Unicode.GetBytes(e.Message));
                    BVarChar(t, "SqlServer");
                    BVarChar(t, "");
                    t.Write(1);
                });
                Done(w, 0x02, 0);
                return;
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    if (types[i] == NVarChar && row[i] is DBNull)
                        w.Write((ushort)0xFFFF);
                    else if (types[i] == NVarChar)
                    {
                        var text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                    else if (row[i] is DBNull)
                        w.Write((byte)0);
                    else
                    {
                        w.Write((byte)8);
                        if (types[i] == BigInt) w.Write((long)row[i]); else w.Write(Convert.ToDouble(row[i]));
                    }
                }
            }
            Done(w, 0x10, types.Length > 0 ? rows.Count : affected);
        }

        // A column's type comes from its values (all integers: bigint; any real: float; else
        // nvarchar), and for an empty or all-NULL column from its declared type.
        static byte ColumnType(List<object> values, string declared)
        {
            if (values.Count == 0)
            {
                declared = declared.ToUpperInvariant();
                return declared.Contains("INT") ? BigInt
                    : new[] { "REAL", "FLOA", "DOUB", "DEC" }.Any(declared.Contains) ? Float : NVarChar;
            }
            return values.All(v => v is long) ? BigInt : values.All(v => v is long || v is double) ? Float : NVarChar;
        }

        static byte[] Reply(Action<BinaryWriter> write)
        {
            var reply = new MemoryStream();
            write(new BinaryWriter(reply));
            return reply.ToArray();
        }

        static void Token(BinaryWriter w, byte type, Action<BinaryWriter> write)
        {
            var body = Reply(write);
            w.Write(type);
            w.Write((ushort)body.Length);
            w.Write(body);
        }

        static void Done(BinaryWriter w, ushort status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
