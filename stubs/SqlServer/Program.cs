// Stand-in for Microsoft SQL Server, which can't be had here: a small server that speaks TDS 7.4
// (without TLS) on 127.0.0.1, as System.Data.SqlClient does, and runs what it gets on one
// in-memory SQLite database (Mono.Data.Sqlite). Of T-SQL it handles only what this project's SQL
// needs and SQLite lacks: scripts split at GO lines, CREATE PROCEDURE (kept by name, its body run
// with the call's values), sp_executesql and SELECT TOP n.
// Usage: mono SqlServer.exe PORT [script.sql ...]   (the scripts run at start, as sqlcmd -i would)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Ignores the LOGIN7 message entirely, so any user name and password are accepted, and the
    /// requested database and packet size make no difference. SQL Server checks the login and
    /// switches to the requested database, while this stub always reports database master and a
    /// packet size of 4096.
    /// </summary>
    public class Server
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Regex Go = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex SelectTop = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s+(.*?)[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        class Procedure
        {
            public List<string> Parameters = new List<string>();
            public string Body;
        }

        readonly SqliteConnection _db = new SqliteConnection("Data Source=:memory:");
        readonly Dictionary<string, Procedure> _procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        TcpListener _listener;

        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Runs the scripts, then listens on the port (0: any free one) and returns it.</summary>
        public static int Start(int port, params string[] scripts)
        {
            Server server = new Server();
            server._db.Open();
            foreach (string script in scripts)
                foreach (string batch in Go.Split(File.ReadAllText(script)))
                    if (batch.Trim().Length > 0)
                        server.Execute(batch, new Dictionary<string, object>(), new MemoryStream(), 0xFD);
            server._listener = new TcpListener(IPAddress.Loopback, port);
            server._listener.Start();
            Thread accept = new Thread(server.Accept);
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)server._listener.LocalEndpoint).Port;
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                Thread session = new Thread(() => Serve(client));
                session.IsBackground = true;
                session.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    int type;
                    byte[] message;
                    while ((message = Receive(stream, out type)) != null)
                    {
                        MemoryStream answer = new MemoryStream();
                        switch (type)
                        {
                            case 0x12: PreLogin(answer); break;
                            case 0x10: Login(answer); break;
                            case 0x01: Batch(message, answer); break;
                            case 0x03: Rpc(message, answer); break;
                            case 0x06: Done(answer, 0xFD, 0x20, 0); break;
                            default: continue;
                        }
                        Send(stream, answer.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        static byte[] Receive(Stream stream, out int type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, payload, payload.Length))
                    return null;
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return false;
            return true;
        }

        static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(4096 - 8, payload.Length - offset);
                bool last = offset + size == payload.Length;
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packetId++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(payload, offset, size);
                offset += size;
            } while (offset < payload.Length);
            stream.Flush();
        }

        static void PreLogin(MemoryStream o)
        {
            // Option table (token, offset, length), then VERSION, ENCRYPTION (not supported),
            // INSTOPT, THREADID (empty) and MARS.
            o.Write(new byte[] {
                0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 }, 0, 35);
        }

        static void Login(MemoryStream o)
        {
            o.WriteByte(0xE3); UShort(o, 27); o.WriteByte(1); BVarChar(o, "master"); BVarChar(o, "master");
            o.WriteByte(0xE3); UShort(o, 8); o.WriteByte(7); o.WriteByte(5); o.Write(Collation, 0, 5); o.WriteByte(0);
            o.WriteByte(0xE3); UShort(o, 19); o.WriteByte(4); BVarChar(o, "4096"); BVarChar(o, "4096");
            const string program = "SQL Server stand-in";
            o.WriteByte(0xAD); UShort(o, 1 + 4 + 1 + 2 * program.Length + 4);
            o.WriteByte(1); o.Write(new byte[] { 0x74, 0, 0, 0x04 }, 0, 4); BVarChar(o, program);
            o.Write(new byte[] { 15, 0, 7, 0xD0 }, 0, 4);
            Done(o, 0xFD, 0, 0);
        }

        void Batch(byte[] message, MemoryStream o)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            Answer(o, 0xFD, () => Execute(sql, new Dictionary<string, object>(), o, 0xFD));
        }

        void Rpc(byte[] message, MemoryStream o)
        {
            int at = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, at);
            at += 2;
            string name;
            if (nameLength == 0xFFFF)
            {
                // Of the procedure IDs a client can send in place of a name, only 10
                // (sp_executesql) is handled here. Any other becomes a name made of "#" and the
                // number, which no CREATE PROCEDURE can match, so the call fails. SQL Server runs
                // those procedures.
                name = BitConverter.ToUInt16(message, at) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(message, at);
                at += 2;
            }
            else
            {
                name = Encoding.Unicode.GetString(message, at, nameLength * 2);
                at += nameLength * 2;
            }
            at += 2;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (at < message.Length)
            {
                string parameterName = Encoding.Unicode.GetString(message, at + 1, message[at] * 2);
                at += 1 + message[at] * 2 + 1;
                parameters.Add(new KeyValuePair<string, object>(parameterName, ReadValue(message, ref at)));
            }
            Answer(o, 0xFE, () =>
            {
                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                string body;
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    body = (string)parameters[0].Value;
                    for (int i = 2; i < parameters.Count; i++)
                        values[parameters[i].Key] = parameters[i].Value;
                }
                else
                {
                    Procedure procedure;
                    if (!_procedures.TryGetValue(ProcedureName(name), out procedure))
                        throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                    // Declared parameters that the call leaves out become NULL, whatever default
                    // the CREATE PROCEDURE gives them. SQL Server would use the declared default,
                    // or fail the call when there is none.
                    foreach (string parameter in procedure.Parameters)
                        values[parameter] = null;
                    foreach (KeyValuePair<string, object> parameter in parameters)
                        if (values.ContainsKey(parameter.Key))
                            values[parameter.Key] = parameter.Value;
                    body = procedure.Body;
                }
                int count = Execute(body, values, o, 0xFF);
                // The return status sent is always 0, unlike SQL Server, which sends the value the
                // procedure returns.
                o.WriteByte(0x79); o.Write(BitConverter.GetBytes(0), 0, 4);
                return count;
            });
        }

        /// <summary>Ends the answer with a DONE of the given token, or an ERROR and a DONE flagged error.</summary>
        static void Answer(MemoryStream o, byte doneToken, Func<int> run)
        {
            try
            {
                Done(o, doneToken, 0x10, run());
            }
            catch (Exception e)
            {
                string message = e.Message;
                // Every failure goes out as error number 50000, state 1, class 16, carrying the
                // exception's message. SQL Server sends the number and class that belong to each
                // error.
                o.WriteByte(0xAA);
                UShort(o, 4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * 9 + 1 + 4);
                o.Write(BitConverter.GetBytes(50000), 0, 4); o.WriteByte(1); o.WriteByte(16);
                UShort(o, message.Length); o.Write(Encoding.Unicode.GetBytes(message), 0, 2 * message.Length);
                BVarChar(o, "localhost"); BVarChar(o, ""); o.Write(BitConverter.GetBytes(1), 0, 4);
                Done(o, doneToken, 0x02, 0);
            }
        }

        static string ProcedureName(string name)
        {
            name = name.Replace("[", "").Replace("]", "");
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        /// <summary>Runs one batch on SQLite and writes its result sets; returns the rows affected.</summary>
        int Execute(string sql, Dictionary<string, object> values, MemoryStream o, byte doneToken)
        {
            // All connections share one SQLite connection and run one batch at a time under this
            // lock, so a TEMP table made through one client connection is visible to every other,
            // unlike SQL Server, where temporary tables belong to their session.
            lock (_db)
            {
                Match create = CreateProcedure.Match(sql);
                if (create.Success)
                {
                    Procedure procedure = new Procedure { Body = create.Groups[3].Value };
                    foreach (Match parameter in Regex.Matches(create.Groups[2].Value, @"@\w+"))
                        procedure.Parameters.Add(parameter.Value);
                    _procedures[ProcedureName(create.Groups[1].Value)] = procedure;
                    return 0;
                }
                using (SqliteCommand command = _db.CreateCommand())
                {
                    command.CommandText = SelectTop.Replace(sql, "SELECT $2 LIMIT $1");
                    foreach (KeyValuePair<string, object> value in values)
                        command.Parameters.Add(new SqliteParameter(value.Key, value.Value ?? DBNull.Value));
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                                Done(o, doneToken, 0x11, WriteResult(reader, o));
                        } while (reader.NextResult());
                        return Math.Max(reader.RecordsAffected, 0);
                    }
                }
            }
        }

        static int WriteResult(SqliteDataReader reader, MemoryStream o)
        {
            Type[] types = new Type[reader.FieldCount];
            o.WriteByte(0x81); UShort(o, types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                Type type = reader.GetFieldType(i);
                // Result columns keep only a few types: whole numbers, bit and datetime as SQLite
                // reports them, every floating or decimal type as float, and anything else as
                // nvarchar(4000). A column can therefore reach the client with another type than
                // the one SQL Server would give it.
                types[i] = type == typeof(int) || type == typeof(short) || type == typeof(long) || type == typeof(byte)
                    || type == typeof(bool) || type == typeof(DateTime) ? type
                    : type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? typeof(double) : typeof(string);
                o.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 }, 0, 6);
                if (types[i] == typeof(string)) { o.WriteByte(0xE7); UShort(o, 8000); o.Write(Collation, 0, 5); }
                else if (types[i] == typeof(bool)) { o.WriteByte(0x68); o.WriteByte(1); }
                else if (types[i] == typeof(double)) { o.WriteByte(0x6D); o.WriteByte(8); }
                else if (types[i] == typeof(DateTime)) { o.WriteByte(0x6F); o.WriteByte(8); }
                else { o.WriteByte(0x26); o.WriteByte((byte)Size(types[i])); }
                BVarChar(o, reader.GetName(i));
            }
            int rows = 0;
            for (; reader.Read(); rows++)
            {
                o.WriteByte(0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    object value = reader.GetValue(i);
                    if (value == DBNull.Value)
                    {
                        if (types[i] == typeof(string)) UShort(o, 0xFFFF); else o.WriteByte(0);
                        continue;
                    }
                    value = Convert.ChangeType(value, types[i], CultureInfo.InvariantCulture);
                    if (value is string)
                    {
                        byte[] text = Encoding.Unicode.GetBytes((string)value);
                        UShort(o, text.Length); o.Write(text, 0, text.Length);
                    }
                    else if (value is bool) { o.WriteByte(1); o.WriteByte((bool)value ? (byte)1 : (byte)0); }
                    else if (value is double) { o.WriteByte(8); o.Write(BitConverter.GetBytes((double)value), 0, 8); }
                    else if (value is DateTime)
                    {
                        DateTime time = (DateTime)value;
                        o.WriteByte(8);
                        o.Write(BitConverter.GetBytes((time.Date - new DateTime(1900, 1, 1)).Days), 0, 4);
                        o.Write(BitConverter.GetBytes((uint)Math.Round(time.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond)), 0, 4);
                    }
                    else
                    {
                        byte[] number = BitConverter.GetBytes(Convert.ToInt64(value));
                        o.WriteByte((byte)Size(types[i])); o.Write(number, 0, Size(types[i]));
                    }
                }
            }
            return rows;
        }

        static int Size(Type integer)
        {
            return integer == typeof(long) ? 8 : integer == typeof(int) ? 4 : integer == typeof(short) ? 2 : 1;
        }

        /// <summary>Reads a parameter's TYPE_INFO and value.</summary>
        static object ReadValue(byte[] message, ref int at)
        {
            byte type = message[at++];
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F:
                    {
                        int length = message[at + 1];
                        at += 2;
                        int start = at;
                        at += length;
                        if (length == 0) return null;
                        if (type == 0x68) return message[start] != 0;
                        if (type == 0x6D) return length == 8 ? BitConverter.ToDouble(message, start) : BitConverter.ToSingle(message, start);
                        if (type == 0x6F)
                            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(message, start))
                                .AddTicks((long)Math.Round(BitConverter.ToUInt32(message, start + 4) * (double)TimeSpan.TicksPerSecond / 300));
                        return length == 8 ? BitConverter.ToInt64(message, start) : length == 4 ? BitConverter.ToInt32(message, start)
                            : length == 2 ? BitConverter.ToInt16(message, start) : (object)message[start];
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    {
                        at += 2 + 5;
                        int length = BitConverter.ToUInt16(message, at);
                        at += 2;
                        if (length == 0xFFFF) return null;
                        at += length;
                        return (type & 0x40) != 0 ? Encoding.Unicode.GetString(message, at - length, length)
                            : Encoding.GetEncoding(1252).GetString(message, at - length, length);
                    }
                default:
                    throw new NotSupportedException("The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        static void Done(MemoryStream o, byte token, int status, long count)
        {
            o.WriteByte(token); UShort(o, status); UShort(o, 0xC1); o.Write(BitConverter.GetBytes(count), 0, 8);
        }

        static void UShort(MemoryStream o, int value)
        {
            o.WriteByte((byte)value); o.WriteByte((byte)(value >> 8));
        }

        static void BVarChar(MemoryStream o, string text)
        {
            o.WriteByte((byte)text.Length);
            o.Write(Encoding.Unicode.GetBytes(text), 0, 2 * text.Length);
        }
    }
}
