// Stand-in for Microsoft SQL Server, which cannot run here. It serves the config export tool
// (src/workflow/Form1.cs, WorkFlow.exe): a TDS 7.4 listener on 127.0.0.1 that takes SQL Server
// logins (no encryption, no Windows login) and answers the statements that tool sends, computed
// from a data file (catalog.json): the database list, sys.procedures, the procedure detail batch
// and SELECTs over the data file's tables. Start: SqlServerStub.exe PORT [DATAFILE]; with
// SQLSTUB_LOG=1 it prints each login and statement.
// Data file: {"login": {user, password, defaultDatabase}, "databases": {NAME: {"procedures": [{name,
// "parameters": [{name, mode (IN|INOUT), type}], "firstResultSet": [{name, type}]}],
// "tables": {TABLE: [row objects]}}}}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SqlServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.json");
            var catalog = JObject.Parse(File.ReadAllText(file));
            var created = File.GetLastWriteTime(file);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port + " (data: " + file + ")");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, catalog, created).Run()) { IsBackground = true }.Start();
            }
        }
    }

    class SqlError : Exception
    {
        public readonly int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>A result set: column names and rows of string, int, DateTime or null.</summary>
    class Result
    {
        public string[] Columns;
        public List<object[]> Rows = new List<object[]>();
    }

    class Session
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        static readonly bool Log = Environment.GetEnvironmentVariable("SQLSTUB_LOG") == "1";
        readonly TcpClient client;
        readonly Stream stream;
        readonly JObject catalog;
        readonly DateTime created;
        string database;

        public Session(TcpClient client, JObject catalog, DateTime created)
        {
            this.client = client;
            stream = client.GetStream();
            this.catalog = catalog;
            this.created = created;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte[] msg = ReadMessage(out type);
                    try
                    {
                        // Any packet type other than pre-login, login, SQL batch or RPC ends the
                        // session, whereas SQL Server also takes others such as attention and
                        // transaction manager requests.
                        if (type == 0x12) Send(PreLoginResponse());
                        else if (type == 0x10) Send(Login(msg));
                        else if (type == 0x01) Send(Execute(Ucs2(msg, AllHeaders(msg), msg.Length - AllHeaders(msg)), new Dictionary<string, object>()));
                        else if (type == 0x03) Send(Rpc(msg));
                        else throw new IOException("unexpected packet type " + type);
                    }
                    catch (SqlError e)
                    {
                        Send(Error(e.Number, 16, e.Message, 0x02));
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally { client.Close(); }
        }

        byte[] ReadMessage(out byte type)
        {
            var ms = new MemoryStream();
            byte status;
            do
            {
                byte[] header = ReadExact(8);
                type = header[0];
                status = header[1];
                ms.Write(ReadExact(((header[2] << 8) | header[3]) - 8), 0, ((header[2] << 8) | header[3]) - 8);
            } while ((status & 1) == 0);
            return ms.ToArray();
        }

        byte[] ReadExact(int n)
        {
            var buf = new byte[n];
            for (int read = 0; read < n;)
            {
                int r = stream.Read(buf, read, n - read);
                if (r <= 0) throw new IOException("closed");
                read += r;
            }
            return buf;
        }

        // Replies go out as tabular-result packets (type 4) of at most 4096 bytes.
        void Send(byte[] payload)
        {
            byte id = 1;
            for (int pos = 0; pos < payload.Length || pos == 0; id++)
            {
                int len = Math.Min(4088, payload.Length - pos);
                bool last = pos + len >= payload.Length;
                var packet = new byte[len + 8];
                packet[0] = 4;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                packet[6] = id;
                Buffer.BlockCopy(payload, pos, packet, 8, len);
                stream.Write(packet, 0, packet.Length);
                pos += len;
                if (last) break;
            }
        }

        static byte[] PreLoginResponse()
        {
            // VERSION, ENCRYPTION = 2 (not supported), INSTOPT = 0, MARS = 0.
            return new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                                16, 0, 0x10, 0x68, 0, 0, 2, 0, 0 };
        }

        byte[] Login(byte[] m)
        {
            Func<int, string> field = at => Ucs2(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            string user = field(40);
            var pw = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int i = 0; i < pw.Length; i++)
            {
                int b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                pw[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            string password = Encoding.Unicode.GetString(pw);
            string requested = field(68);
            if (Log) Console.WriteLine("LOGIN user=" + user + " database=" + requested);
            var login = (JObject)catalog["login"];
            if (user != (string)login["user"] || password != (string)login["password"])
                return Error(18456, 14, "Login failed for user '" + user + "'.", 0x02);
            string db = requested == "" ? (string)login["defaultDatabase"] : requested;
            if (FindDatabase(db) == null)
                return Error(4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.", 0x02);
            database = FindDatabase(db).Name;
            var w = new TdsWriter();
            w.EnvChange(1, w.BVarChar(database), w.BVarChar("master"));
            w.EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
            var ack = new TdsWriter();
            ack.Bytes(1, 0x74, 0, 0, 4);
            ack.Bytes(ack.BVarChar("SqlServerStub"));
            ack.Bytes(16, 0, 0x10, 0x68);
            w.Token(0xAD, ack.ToArray());
            w.EnvChange(4, w.BVarChar("4096"), w.BVarChar(BitConverter.ToUInt32(m, 8).ToString()));
            w.Bytes(Done(0, 0, 0));
            return w.ToArray();
        }

        JProperty FindDatabase(string name)
        {
            return ((JObject)catalog["databases"]).Properties()
                .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Every RPC is handled as sp_executesql: the procedure name or id is skipped, the first
        /// value is taken as the statement and the second is dropped, so no other procedure is run
        /// the way SQL Server would run it.
        /// </summary>
        byte[] Rpc(byte[] m)
        {
            int pos = AllHeaders(m);
            ushort nameLen = BitConverter.ToUInt16(m, pos);
            pos += 2;
            if (nameLen == 0xFFFF) pos += 2;
            else pos += nameLen * 2;
            pos += 2; // option flags
            var values = new List<KeyValuePair<string, object>>();
            while (pos < m.Length && m[pos] != 0x80 && m[pos] != 0xFF)
            {
                string name = Ucs2(m, pos + 1, m[pos] * 2);
                pos += 1 + m[pos] * 2 + 1;
                values.Add(new KeyValuePair<string, object>(name, ReadValue(m, ref pos)));
            }
            // sp_executesql: statement, parameter declarations, then the values.
            var parameters = values.Skip(2).ToDictionary(v => v.Key, v => v.Value, StringComparer.OrdinalIgnoreCase);
            return Execute((string)values[0].Value, parameters);
        }

        static object ReadValue(byte[] m, ref int pos)
        {
            byte type = m[pos++];
            // Only NVARCHAR values are read, with their collation bytes skipped; any other
            // parameter type gets error 8016, where SQL Server accepts all of its types.
            if (type != 0xE7) throw new SqlError(8016, "The SQL Server stand-in does not take parameters of type 0x" + type.ToString("X2") + ".");
            ushort max = BitConverter.ToUInt16(m, pos);
            pos += 2 + 5;
            var ms = new MemoryStream();
            if (max == 0xFFFF)
            {
                ulong total = BitConverter.ToUInt64(m, pos);
                pos += 8;
                if (total == ulong.MaxValue) return null;
                for (uint chunk; (chunk = BitConverter.ToUInt32(m, pos)) != 0; pos += 4 + (int)chunk)
                    ms.Write(m, pos + 4, (int)chunk);
                pos += 4;
            }
            else
            {
                ushort len = BitConverter.ToUInt16(m, pos);
                pos += 2;
                if (len == 0xFFFF) return null;
                ms.Write(m, pos, len);
                pos += len;
            }
            return Encoding.Unicode.GetString(ms.ToArray());
        }

        static int AllHeaders(byte[] m)
        {
            return (int)BitConverter.ToUInt32(m, 0);
        }

        static string Ucs2(byte[] m, int offset, int count)
        {
            return Encoding.Unicode.GetString(m, offset, count);
        }

        byte[] Execute(string sql, Dictionary<string, object> parameters)
        {
            if (Log) Console.WriteLine("SQL [" + database + "] " + sql.Trim() + " " + JsonConvert.SerializeObject(parameters));
            Result result;
            object name;
            if (sql.IndexOf("sys.dm_exec_describe_first_result_set", StringComparison.OrdinalIgnoreCase) >= 0)
                result = DescribeProcedure(parameters.TryGetValue("@spName", out name) ? name as string : null);
            else if (Regex.IsMatch(sql, @"\bFROM\s+(master\.\w*\.sysdatabases|sys\.databases)\b", RegexOptions.IgnoreCase))
                result = Databases(parameters.TryGetValue("@Name", out name) ? name as string : null);
            else
                result = Select(sql);
            var w = new TdsWriter();
            w.Rows(result);
            w.Bytes(Done(0x10, 0xC1, result.Rows.Count));
            return w.ToArray();
        }

        Result Databases(string name)
        {
            var result = new Result { Columns = new[] { "database_name", "dbid", "create_date" } };
            // dbid is the database's position in the data file, counting from 1, and every
            // create_date is the data file's write time; SQL Server reports each database's own id
            // and creation date.
            int dbid = 0;
            foreach (var db in ((JObject)catalog["databases"]).Properties())
            {
                dbid++;
                if (name == null || string.Equals(name, db.Name, StringComparison.OrdinalIgnoreCase))
                    result.Rows.Add(new object[] { db.Name, dbid, created });
            }
            return result;
        }

        IEnumerable<JObject> Procedures()
        {
            var procs = FindDatabase(database).Value["procedures"];
            return procs == null ? Enumerable.Empty<JObject>() : procs.Cast<JObject>();
        }

        // The detail batch of Form1.GetStoredProcedureDetails: INOUT parameters for 'sp_i_'/'sp_u_'
        // names that have them, else the first result set; the first result set for 'sp_s_'/'sp_sa';
        // NULL for any other name or an empty set. Rows as FOR JSON PATH writes them.
        Result DescribeProcedure(string spName)
        {
            var result = new Result { Columns = new[] { "ParametersJson" } };
            string type = spName == null ? null : new string(spName.ToLowerInvariant().Take(5).ToArray());
            var proc = Procedures().FirstOrDefault(p => string.Equals((string)p["name"], spName, StringComparison.OrdinalIgnoreCase));
            JArray output = null;
            if (type == "sp_i_" || type == "sp_u_")
            {
                var inout = proc == null || proc["parameters"] == null ? new List<JToken>()
                    : proc["parameters"].Where(p => (string)p["mode"] == "INOUT").ToList();
                output = inout.Count > 0
                    ? new JArray(inout.Select(p => new JObject(new JProperty("ParamName", ((string)p["name"]).Substring(1)), new JProperty("DataType", BareType((string)p["type"])))))
                    : FirstResultSet(proc);
            }
            if (type == "sp_s_" || type == "sp_sa")
                output = FirstResultSet(proc);
            result.Rows.Add(new object[] { output == null || output.Count == 0 ? null : output.ToString(Formatting.None) });
            return result;
        }

        static JArray FirstResultSet(JObject proc)
        {
            if (proc == null || proc["firstResultSet"] == null) return null;
            var columns = proc["firstResultSet"].Select(c => new { name = (string)c["name"], type = BareType((string)c["type"]) }).Distinct();
            return new JArray(columns.Select(c => new JObject(new JProperty("ParamName", c.name), new JProperty("DataType", c.type))));
        }

        static string BareType(string type)
        {
            return type.IndexOf('(') > 0 ? type.Substring(0, type.IndexOf('(')) : type;
        }

        // SELECT items FROM table [WHERE column LIKE 'pattern'] [ORDER BY column]; an item is a
        // column or REPLACE(column, 'a', 'b'), with an optional [AS] alias.
        Result Select(string sql)
        {
            var match = Regex.Match(sql, @"^\s*SELECT\s+(?<items>.+?)\s+FROM\s+(?<table>[\w.]+)(\s+WHERE\s+(?<col>\w+)\s+LIKE\s+'(?<like>(?:[^']|'')*)')?(\s+ORDER\s+BY\s+(?<order>\w+))?\s*;?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // A batch is read as one statement, and statements outside the shapes handled here get
            // error 50000, whereas SQL Server runs any valid T-SQL and batches of several
            // statements.
            if (!match.Success) throw new SqlError(50000, "The SQL Server stand-in does not answer this statement: " + sql.Trim());
            string table = match.Groups["table"].Value;
            List<JObject> rows;
            if (string.Equals(table, "sys.procedures", StringComparison.OrdinalIgnoreCase))
                rows = Procedures().Select(p => new JObject(new JProperty("name", p["name"]))).ToList();
            else
            {
                var tables = FindDatabase(database).Value["tables"] as JObject;
                var data = tables == null ? null : tables.Properties().FirstOrDefault(p => string.Equals(p.Name, table, StringComparison.OrdinalIgnoreCase));
                if (data == null) throw new SqlError(208, "Invalid object name '" + table + "'.");
                rows = data.Value.Cast<JObject>().ToList();
            }
            if (match.Groups["col"].Success)
            {
                // Only % and _ act as wildcards here, and brackets match literally, whereas SQL
                // Server's LIKE reads [ ] as a character set.
                var like = new Regex("^" + Regex.Escape(match.Groups["like"].Value.Replace("''", "'")).Replace("%", ".*").Replace("_", ".") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                rows = rows.Where(r => like.IsMatch((string)Column(r, match.Groups["col"].Value) ?? "")).ToList();
            }
            // Rows are ordered by ordinal, case-insensitive string comparison, not by the
            // collation's rules as SQL Server would order them.
            if (match.Groups["order"].Success)
                rows = rows.OrderBy(r => (string)Column(r, match.Groups["order"].Value), StringComparer.OrdinalIgnoreCase).ToList();

            var items = new List<Func<JObject, object>>();
            var result = new Result();
            var names = new List<string>();
            foreach (string item in Regex.Split(match.Groups["items"].Value, @",(?![^(]*\))"))
            {
                var m = Regex.Match(item.Trim(), @"^(?:REPLACE\(\s*(?<rcol>\w+)\s*,\s*'(?<from>(?:[^']|'')*)'\s*,\s*'(?<to>(?:[^']|'')*)'\s*\)|(?<col>\w+))(?:\s+(?:AS\s+)?(?<alias>\w+))?$", RegexOptions.IgnoreCase);
                if (!m.Success) throw new SqlError(102, "Incorrect syntax near '" + item.Trim() + "'.");
                if (m.Groups["rcol"].Success)
                {
                    string col = m.Groups["rcol"].Value, from = m.Groups["from"].Value.Replace("''", "'"), to = m.Groups["to"].Value.Replace("''", "'");
                    items.Add(r => ((string)Column(r, col))?.Replace(from, to));
                    names.Add(m.Groups["alias"].Success ? m.Groups["alias"].Value : "");
                }
                else
                {
                    string col = m.Groups["col"].Value;
                    items.Add(r => Column(r, col));
                    names.Add(m.Groups["alias"].Success ? m.Groups["alias"].Value : col);
                }
            }
            result.Columns = names.ToArray();
            foreach (var row in rows)
                result.Rows.Add(items.Select(f => f(row)).ToArray());
            return result;
        }

        static object Column(JObject row, string name)
        {
            var prop = row.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (prop == null) throw new SqlError(207, "Invalid column name '" + name + "'.");
            return prop.Value.Type == JTokenType.Integer ? (object)(int)prop.Value : prop.Value.Type == JTokenType.Null ? null : (string)prop.Value;
        }

        static byte[] Done(ushort status, ushort command, long rows)
        {
            var w = new TdsWriter();
            w.Bytes(0xFD);
            w.Bytes(BitConverter.GetBytes(status));
            w.Bytes(BitConverter.GetBytes(command));
            w.Bytes(BitConverter.GetBytes(rows));
            return w.ToArray();
        }

        static byte[] Error(int number, byte severity, string message, ushort doneStatus)
        {
            var e = new TdsWriter();
            e.Bytes(BitConverter.GetBytes(number));
            e.Bytes(1, severity);
            e.Bytes(BitConverter.GetBytes((ushort)message.Length));
            e.Bytes(Encoding.Unicode.GetBytes(message));
            e.Bytes(e.BVarChar("SqlServerStub"));
            e.Bytes(e.BVarChar(""));
            // The state is always 1 and the line number always 1, where SQL Server reports the
            // batch line at which the error arose.
            e.Bytes(BitConverter.GetBytes(1));
            var w = new TdsWriter();
            w.Token(0xAA, e.ToArray());
            w.Bytes(Done(doneStatus, 0, 0));
            return w.ToArray();
        }
    }

    class TdsWriter
    {
        readonly MemoryStream ms = new MemoryStream();

        public void Bytes(params byte[] b) { ms.Write(b, 0, b.Length); }

        public byte[] ToArray() { return ms.ToArray(); }

        public byte[] BVarChar(string s)
        {
            return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
        }

        public void Token(byte token, byte[] body)
        {
            Bytes(token);
            Bytes(BitConverter.GetBytes((ushort)body.Length));
            Bytes(body);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3, new[] { type }.Concat(newValue).Concat(oldValue).ToArray());
        }

        // COLMETADATA and ROW tokens: strings as NVARCHAR(MAX), whole numbers as INT, dates as DATETIME.
        public void Rows(Result result)
        {
            // Each column takes the type of its first non-null value, or NVARCHAR(MAX) if all
            // values are null; SQL Server sends the column's declared type whatever the values
            // are.
            var kinds = new Type[result.Columns.Length];
            for (int c = 0; c < kinds.Length; c++)
                kinds[c] = result.Rows.Select(r => r[c]).Where(v => v != null).Select(v => v.GetType()).FirstOrDefault() ?? typeof(string);
            Bytes(0x81);
            Bytes(BitConverter.GetBytes((ushort)kinds.Length));
            for (int c = 0; c < kinds.Length; c++)
            {
                Bytes(0, 0, 0, 0, 1, 0);
                if (kinds[c] == typeof(int)) Bytes(0x26, 4);
                else if (kinds[c] == typeof(DateTime)) Bytes(0x6F, 8);
                else Bytes(0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34);
                Bytes(BVarChar(result.Columns[c]));
            }
            foreach (var row in result.Rows)
            {
                Bytes(0xD1);
                for (int c = 0; c < kinds.Length; c++)
                {
                    object v = row[c];
                    if (kinds[c] == typeof(int)) { if (v == null) Bytes(0); else { Bytes(4); Bytes(BitConverter.GetBytes((int)v)); } }
                    else if (kinds[c] == typeof(DateTime))
                    {
                        if (v == null) Bytes(0);
                        else
                        {
                            var d = (DateTime)v;
                            Bytes(8);
                            Bytes(BitConverter.GetBytes((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays));
                            Bytes(BitConverter.GetBytes((uint)(d.TimeOfDay.TotalMilliseconds * 0.3)));
                        }
                    }
                    else if (v == null) Bytes(BitConverter.GetBytes(ulong.MaxValue));
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes((string)v);
                        Bytes(BitConverter.GetBytes((ulong)text.Length));
                        if (text.Length > 0) { Bytes(BitConverter.GetBytes((uint)text.Length)); Bytes(text); }
                        Bytes(0, 0, 0, 0);
                    }
                }
            }
        }
    }
}
