// Stands in for SQL Server (part of the TDS stand-in, see Program.cs): one client connection. Reads TDS messages
// (PRELOGIN, LOGIN7, SQL batch, RPC, attention), hands the work to PgBackend and writes back the token stream
// SqlClient expects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one client connection: it reads PRELOGIN, then LOGIN7, then loops over requests,
    /// turning batches and RPCs into PgBackend calls and their results into TDS tokens, one reply
    /// message per request. Unlike SQL Server, it never negotiates encryption, and it reads the
    /// next message only after the previous one is fully answered.
    /// </summary>
    sealed class TdsSession
    {
        // Packet types
        const byte PT_BATCH = 0x01, PT_RPC = 0x03, PT_REPLY = 0x04, PT_ATTENTION = 0x06, PT_TRANSACTION = 0x0E,
            PT_LOGIN7 = 0x10, PT_PRELOGIN = 0x12;
        // Packet status bits
        const byte ST_EOM = 0x01, ST_RESET = 0x08, ST_RESET_SKIPTRAN = 0x10;
        // Tokens
        const byte TK_COLMETADATA = 0x81, TK_ROW = 0xD1, TK_DONE = 0xFD, TK_DONEPROC = 0xFE, TK_DONEINPROC = 0xFF,
            TK_ERROR = 0xAA, TK_LOGINACK = 0xAD, TK_ENVCHANGE = 0xE3, TK_RETURNSTATUS = 0x79, TK_RETURNVALUE = 0xAC;
        // DONE status bits and current-command values
        const int DONE_FINAL = 0x00, DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
        const int CMD_SELECT = 0xC1, CMD_UPDATE = 0xC5, CMD_EXECUTE = 0xE0;
        // RPC procedure ids that SqlClient sends instead of a name
        const int PROCID_EXECUTESQL = 10;

        static int nextSpid = 51;

        readonly TcpClient client;
        readonly Stream net;
        readonly Config cfg;
        readonly int spid = Interlocked.Increment(ref nextSpid);
        int packetSize = 4096;
        byte packetId;
        PgBackend pg;
        string login;

        public TdsSession(TcpClient client, Config cfg)
        {
            this.client = client;
            this.cfg = cfg;
            net = client.GetStream();
        }

        public void Run()
        {
            try
            {
                if (!ReadMessage(out byte type, out _, out byte[] payload) || type != PT_PRELOGIN) return;
                Send(PreloginReply());
                if (!ReadMessage(out type, out _, out payload) || type != PT_LOGIN7) return;
                if (!Login(payload)) return;

                while (ReadMessage(out type, out byte status, out payload))
                {
                    var w = new TdsWriter();
                    if ((status & (ST_RESET | ST_RESET_SKIPTRAN)) != 0)
                    {
                        // A pooled connection is being reused: start a fresh PostgreSQL session and acknowledge.
                        pg.Reset();
                        w.Byte(TK_ENVCHANGE); w.UShort(3); w.Byte(18); w.Byte(0); w.Byte(0);
                    }
                    switch (type)
                    {
                        case PT_BATCH: Batch(w, payload); break;
                        case PT_RPC: Rpc(w, payload); break;
                        // Attention is only acknowledged. The request before it has already been
                        // answered in full, so nothing is cancelled, whereas SQL Server stops the
                        // running batch.
                        case PT_ATTENTION: Done(w, TK_DONE, DONE_ATTN, 0, 0); break;
                        // SQL Server carries out transaction manager requests such as begin,
                        // commit and rollback; this stub refuses every one with error 50000.
                        case PT_TRANSACTION:
                            Error(w, new SqlError(50000, 16, "The SQL Server stand-in does not support transaction manager requests."), "");
                            Done(w, TK_DONE, DONE_ERROR, 0, 0);
                            break;
                        default: return;
                    }
                    Send(w.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception e) { Console.Error.WriteLine("session {0}: {1}", spid, e); }
            finally
            {
                pg?.Dispose();
                client.Close();
            }
        }

        // ---------------------------------------------------------------- packets

        bool ReadMessage(out byte type, out byte status, out byte[] payload)
        {
            var ms = new MemoryStream();
            type = 0; status = 0; payload = null;
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadFull(header, 8)) return false;
                int len = (header[2] << 8) | header[3];
                if (first) { type = header[0]; status = header[1]; first = false; }
                var body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return false;
                ms.Write(body, 0, body.Length);
                if ((header[1] & ST_EOM) != 0) break;
            }
            payload = ms.ToArray();
            return true;
        }

        bool ReadFull(byte[] buf, int n)
        {
            int got = 0;
            while (got < n)
            {
                int r = net.Read(buf, got, n - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        /// <summary>Sends one reply message, split into packets of the negotiated size.</summary>
        void Send(byte[] data)
        {
            int max = packetSize - 8;
            int off = 0;
            var ms = new MemoryStream();
            do
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                int len = n + 8;
                ms.WriteByte(PT_REPLY); ms.WriteByte(last ? ST_EOM : (byte)0);
                ms.WriteByte((byte)(len >> 8)); ms.WriteByte((byte)len);
                ms.WriteByte((byte)(spid >> 8)); ms.WriteByte((byte)spid);
                ms.WriteByte(++packetId); ms.WriteByte(0);
                ms.Write(data, off, n);
                off += n;
            } while (off < data.Length);
            var all = ms.ToArray();
            net.Write(all, 0, all.Length);
            net.Flush();
        }

        // ---------------------------------------------------------------- PRELOGIN / LOGIN7

        static byte[] PreloginReply()
        {
            var options = new List<(byte token, byte[] data)>
            {
                (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), // VERSION 15.0.2000
                (0x01, new byte[] { 0x02 }),                    // ENCRYPTION: ENCRYPT_NOT_SUP
                (0x02, new byte[] { 0x00 }),                    // INSTOPT: instance matches
                (0x03, new byte[0]),                            // THREADID
                (0x04, new byte[] { 0x00 }),                    // MARS off
            };
            var w = new MemoryStream();
            int offset = options.Count * 5 + 1;
            foreach (var (token, data) in options)
            {
                w.WriteByte(token);
                w.WriteByte((byte)(offset >> 8)); w.WriteByte((byte)offset);
                w.WriteByte((byte)(data.Length >> 8)); w.WriteByte((byte)data.Length);
                offset += data.Length;
            }
            w.WriteByte(0xFF);
            foreach (var (_, data) in options) w.Write(data, 0, data.Length);
            return w.ToArray();
        }

        bool Login(byte[] p)
        {
            var r = new TdsReader(p);
            r.Pos = 8;
            int requestedPacketSize = r.Int();
            string Field(int at, bool password = false)
            {
                int off = BitConverter.ToUInt16(p, at), len = BitConverter.ToUInt16(p, at + 2);
                var b = new byte[len * 2];
                Buffer.BlockCopy(p, off, b, 0, b.Length);
                if (password)
                    for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(((x << 4) & 0xF0) | (x >> 4)); }
                return Encoding.Unicode.GetString(b);
            }
            string user = Field(40), password = Field(44, true), database = Field(68);

            var w = new TdsWriter();
            if (!string.Equals(user, cfg.User, StringComparison.OrdinalIgnoreCase) || password != cfg.Password)
            {
                Error(w, new SqlError(18456, 14, string.Format("Login failed for user '{0}'.", user)), "");
                Done(w, TK_DONE, DONE_ERROR, 0, 0);
                Send(w.ToArray());
                return false;
            }
            if (database.Length > 0 && !string.Equals(database, cfg.Database, StringComparison.OrdinalIgnoreCase))
            {
                Error(w, new SqlError(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database)), "");
                Error(w, new SqlError(18456, 14, string.Format("Login failed for user '{0}'.", user)), "");
                Done(w, TK_DONE, DONE_ERROR, 0, 0);
                Send(w.ToArray());
                return false;
            }
            login = user;
            pg = new PgBackend(cfg.PgConnectionString, login);

            EnvChange(w, 1, cfg.Database, "master");
            var coll = new TdsWriter();
            coll.Byte(7); coll.Byte(5); coll.Bytes(TdsType.DefaultCollation); coll.Byte(0);
            w.Byte(TK_ENVCHANGE); w.UShort(coll.Length); w.Bytes(coll.ToArray());
            // The language is always us_english, whatever LOGIN7 asks for, whereas SQL Server
            // switches to the requested language.
            EnvChange(w, 2, "us_english", "");

            var ack = new TdsWriter();
            ack.Byte(1);                                   // interface: SQL_TSQL
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });   // 15.0.2000
            w.Byte(TK_LOGINACK); w.UShort(ack.Length); w.Bytes(ack.ToArray());

            int newSize = requestedPacketSize >= 512 && requestedPacketSize <= 32767 ? requestedPacketSize : 4096;
            EnvChange(w, 4, newSize.ToString(), packetSize.ToString());
            Done(w, TK_DONE, DONE_FINAL, 0, 0);
            Send(w.ToArray());
            packetSize = newSize;
            return true;
        }

        static void EnvChange(TdsWriter w, byte type, string newValue, string oldValue)
        {
            var e = new TdsWriter();
            e.Byte(type); e.BVarChar(newValue); e.BVarChar(oldValue);
            w.Byte(TK_ENVCHANGE); w.UShort(e.Length); w.Bytes(e.ToArray());
        }

        // ---------------------------------------------------------------- requests

        static void SkipAllHeaders(TdsReader r)
        {
            int total = r.Int();
            r.Pos += total - 4;
        }

        void Batch(TdsWriter w, byte[] payload)
        {
            var r = new TdsReader(payload);
            SkipAllHeaders(r);
            string sql = r.Ucs2((payload.Length - r.Pos) / 2);
            try
            {
                CallResult res = pg.RunSql(sql, null);
                foreach (var set in res.Sets)
                {
                    WriteResultSet(w, set);
                    Done(w, TK_DONE, DONE_MORE | DONE_COUNT, CMD_SELECT, set.Rows.Count);
                }
                if (res.RowCount >= 0) Done(w, TK_DONE, DONE_COUNT, CMD_UPDATE, res.RowCount);
                else Done(w, TK_DONE, DONE_FINAL, 0, 0);
            }
            catch (SqlError e)
            {
                Error(w, e, "");
                Done(w, TK_DONE, DONE_ERROR, 0, 0);
            }
        }

        void Rpc(TdsWriter w, byte[] payload)
        {
            var r = new TdsReader(payload);
            SkipAllHeaders(r);
            while (!r.AtEnd)
            {
                string name = null;
                int procId = 0;
                int nameLen = r.UShort();
                if (nameLen == 0xFFFF) procId = r.UShort(); else name = r.Ucs2(nameLen);
                r.UShort(); // option flags
                var ps = new List<RpcParam>();
                SqlError parseError = null;
                try
                {
                    while (!r.AtEnd && r.Pos < payload.Length && payload[r.Pos] != 0xFF && payload[r.Pos] != 0x80 && payload[r.Pos] != 0xFE)
                    {
                        var p = new RpcParam { Ordinal = ps.Count };
                        p.Name = r.BVarChar();
                        byte flags = r.Byte();
                        p.IsOutput = (flags & 0x01) != 0;
                        p.IsDefault = (flags & 0x02) != 0;
                        p.Type = TdsType.Read(r);
                        p.Value = p.Type.ReadValue(r);
                        ps.Add(p);
                    }
                }
                catch (SqlError e) { parseError = e; r.Pos = payload.Length; }
                if (!r.AtEnd) r.Byte(); // batch separator between several RPCs in one request
                bool more = !r.AtEnd;

                string procName = name ?? (procId == PROCID_EXECUTESQL ? "sp_executesql" : "#" + procId);
                try
                {
                    if (parseError != null) throw parseError;
                    CallResult res;
                    // Of the procedure ids, only sp_executesql is served; SQL Server also accepts
                    // others, such as sp_prepare and sp_execute, which this stub refuses with
                    // error 2812.
                    if (procId == PROCID_EXECUTESQL || IsName(name, "sp_executesql"))
                    {
                        // The second parameter, the @params declaration, is skipped without being
                        // parsed, and the remaining parameters are handed on as they arrive; SQL
                        // Server checks them against that declaration.
                        if (ps.Count == 0 || ps[0].Value is DBNull) throw new SqlError(201, 16, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                        res = pg.RunSql((string)ps[0].Value, ps.GetRange(Math.Min(2, ps.Count), ps.Count - Math.Min(2, ps.Count)));
                    }
                    else if (procId != 0)
                        throw new SqlError(2812, 16, string.Format("The SQL Server stand-in does not support the system procedure with id {0}.", procId));
                    else
                        res = pg.CallProcedure(name, ps);

                    foreach (var set in res.Sets)
                    {
                        WriteResultSet(w, set);
                        Done(w, TK_DONEINPROC, DONE_MORE | DONE_COUNT, CMD_SELECT, set.Rows.Count);
                    }
                    if (res.RowCount >= 0) Done(w, TK_DONEINPROC, DONE_MORE | DONE_COUNT, CMD_UPDATE, res.RowCount);
                    // The return status is always 0, whereas SQL Server sends the value the
                    // procedure returned.
                    w.Byte(TK_RETURNSTATUS); w.Int(0);
                    foreach (var p in ps)
                    {
                        if (!p.IsOutput) continue;
                        object v = res.Outputs.TryGetValue(p.Key, out var o) ? o : p.Value;
                        w.Byte(TK_RETURNVALUE);
                        w.UShort(p.Ordinal);
                        w.BVarChar(p.Name);
                        w.Byte(0x01);   // output parameter
                        w.Int(0);       // user type
                        w.UShort(0);    // flags
                        p.Type.WriteInfo(w);
                        p.Type.WriteValue(w, v);
                    }
                    Done(w, TK_DONEPROC, more ? DONE_MORE : DONE_FINAL, CMD_EXECUTE, 0);
                }
                catch (SqlError e)
                {
                    Error(w, e, procName);
                    Done(w, TK_DONEPROC, DONE_ERROR | (more ? DONE_MORE : 0), CMD_EXECUTE, 0);
                }
            }
        }

        static bool IsName(string name, string expected)
        {
            if (name == null) return false;
            string n = name.Replace("[", "").Replace("]", "");
            int dot = n.LastIndexOf('.');
            return string.Equals(dot >= 0 ? n.Substring(dot + 1) : n, expected, StringComparison.OrdinalIgnoreCase);
        }

        // ---------------------------------------------------------------- tokens

        static void WriteResultSet(TdsWriter w, ResultSet set)
        {
            w.Byte(TK_COLMETADATA);
            w.UShort(set.Names.Length);
            for (int i = 0; i < set.Names.Length; i++)
            {
                w.Int(0);          // user type
                // Every column is declared nullable with user type 0, whereas SQL Server reports
                // each column's real nullability and type.
                w.UShort(0x0001);  // flags: nullable
                set.Types[i].WriteInfo(w);
                w.BVarChar(set.Names[i]);
            }
            foreach (var row in set.Rows)
            {
                w.Byte(TK_ROW);
                for (int i = 0; i < row.Length; i++) set.Types[i].WriteValue(w, row[i]);
            }
        }

        static void Done(TdsWriter w, byte token, int status, int curCmd, long count)
        {
            w.Byte(token); w.UShort(status); w.UShort(curCmd); w.Long(count);
        }

        static void Error(TdsWriter w, SqlError e, string proc)
        {
            var t = new TdsWriter();
            t.Int(e.Number); t.Byte(1); t.Byte(e.Class);
            // State and line number are always 1 and the server name is fixed, whereas SQL Server
            // reports the real ones.
            t.UsVarChar(e.Message); t.BVarChar("SQLSERVER-STANDIN"); t.BVarChar(proc); t.Int(1);
            w.Byte(TK_ERROR); w.UShort(t.Length); w.Bytes(t.ToArray());
        }
    }
}
