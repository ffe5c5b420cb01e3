// Stands in for SQL Server (part of the TDS stand-in, see Program.cs): runs each call in PostgreSQL (Npgsql), one
// PostgreSQL session per TDS connection.
//
// Stored procedure calls: `Schema.p_X` / `[Schema].[p_X]` (default schema dbo) runs the PostgreSQL function
// schema.p_x (names lower-cased, brackets dropped) with the parameters passed by name in named notation
// (`argname => value`, '@' dropped, lower-cased), each value cast to the declared argument type. A parameter the
// client sent as DEFAULT (a C# null) is left out so the function's default applies. What comes back:
//   * a function returning void: no result set;
//   * a function returning a set (SETOF / TABLE) or a scalar: one result set with its rows;
//   * refcursor values (RETURNS SETOF refcursor, or OUT parameters of type refcursor): one result set each, in order;
//   * OUT / INOUT parameters of any other type (a single-row function): the values of the OUTPUT parameters of
//     the same name; an OUT parameter named `rowcount` is the rows-affected count ExecuteNonQuery returns.
// Each call runs in its own transaction. Errors: RAISE ... USING ERRCODE = 'MS0nn' gives error number 50000 of
// class nn (e.g. 'MS011', 'MS016'); other PostgreSQL errors map to the nearest SQL Server number (class 16 mostly).
// SQL batches and sp_executesql run as SQL with [bracketed] T-SQL names turned into PostgreSQL names and @name
// parameters bound by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    sealed class PgBackend : IDisposable
    {
        readonly string connectionString;
        readonly string login;
        NpgsqlConnection conn;

        public PgBackend(string connectionString, string login)
        {
            this.connectionString = connectionString;
            this.login = login;
        }

        NpgsqlConnection Conn
        {
            get
            {
                if (conn == null)
                {
                    var c = new NpgsqlConnection(connectionString);
                    c.Open();
                    // The login is the stand-in's administrator login; functions read it as the current login.
                    using (var cmd = new NpgsqlCommand("SELECT set_config('standin.login', $1, false), set_config('standin.sysadmin', 'on', false)", c))
                    {
                        cmd.Parameters.Add(new NpgsqlParameter { Value = login });
                        cmd.ExecuteNonQuery();
                    }
                    conn = c;
                }
                return conn;
            }
        }

        /// <summary>Starts a fresh PostgreSQL session (RESETCONNECTION of a reused pooled connection).</summary>
        public void Reset()
        {
            conn?.Dispose();
            conn = null;
        }

        public void Dispose() => Reset();

        sealed class Arg
        {
            public string Name, Mode, Type;
            public bool HasDefault;
            public bool IsInput => Mode == "i" || Mode == "b" || Mode == "v";
        }

        public CallResult CallProcedure(string procedure, List<RpcParam> ps)
        {
            return Guard(() =>
            {
                SplitName(procedure, out string schema, out string name, out string shownName);
                var args = new List<Arg>();
                bool retSet = false;
                string retType = null;
                using (var cmd = new NpgsqlCommand(
                    @"SELECT p.proretset, format_type(p.prorettype, NULL), p.pronargdefaults,
                             coalesce(p.proargnames, '{}'::text[]),
                             coalesce(p.proargmodes::text[], '{}'::text[]),
                             array(SELECT format_type(t, NULL) FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY a(t, o) ORDER BY o)
                      FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
                      WHERE n.nspname = $1 AND p.proname = $2 AND p.prokind = 'f'", Conn))
                {
                    cmd.Parameters.Add(new NpgsqlParameter { Value = schema });
                    cmd.Parameters.Add(new NpgsqlParameter { Value = name });
                    using (var rd = cmd.ExecuteReader())
                    {
                        if (!rd.Read()) throw new SqlError(2812, 16, string.Format("Could not find stored procedure '{0}'.", procedure));
                        retSet = rd.GetBoolean(0);
                        retType = rd.GetString(1);
                        int nDefaults = rd.GetInt16(2);
                        var names = (string[])rd.GetValue(3);
                        var modes = (string[])rd.GetValue(4);
                        var types = (string[])rd.GetValue(5);
                        for (int i = 0; i < types.Length; i++)
                            args.Add(new Arg { Name = i < names.Length ? names[i] : "", Mode = modes.Length > 0 ? modes[i] : "i", Type = types[i] });
                        var inputs = args.Where(a => a.IsInput).ToList();
                        for (int i = inputs.Count - nDefaults; i < inputs.Count; i++) inputs[i].HasDefault = true;
                    }
                }

                // Match the parameters by name, as SQL Server does.
                var passed = new List<(Arg arg, RpcParam p)>();
                var inputArgs = args.Where(a => a.IsInput).ToList();
                foreach (var p in ps)
                {
                    Arg arg = p.Name.Length == 0
                        ? (p.Ordinal < inputArgs.Count ? inputArgs[p.Ordinal] : null)
                        : args.FirstOrDefault(a => a.Name == p.Key && a.Mode != "t");
                    if (arg == null)
                        throw new SqlError(8145, 16, string.Format("{0} is not a parameter for procedure {1}.", p.Name.Length > 0 ? p.Name : "#" + (p.Ordinal + 1), shownName));
                    if (p.IsDefault || !arg.IsInput) continue;
                    passed.Add((arg, p));
                }
                foreach (var a in inputArgs)
                    if (!a.HasDefault && !passed.Any(x => x.arg == a))
                        throw new SqlError(201, 16, string.Format("Procedure or function '{0}' expects parameter '@{1}', which was not supplied.", shownName, a.Name));

                var sql = new StringBuilder();
                bool isVoid = retType == "void" && !retSet;
                sql.Append(isVoid ? "SELECT " : "SELECT * FROM ").Append(Quote(schema)).Append('.').Append(Quote(name)).Append('(');
                var cmdParams = new List<NpgsqlParameter>();
                for (int i = 0; i < passed.Count; i++)
                {
                    if (i > 0) sql.Append(", ");
                    sql.Append(Quote(passed[i].arg.Name)).Append(" => $").Append(i + 1).Append("::").Append(passed[i].arg.Type);
                    cmdParams.Add(ToParameter(passed[i].p, null));
                }
                sql.Append(')');

                var res = new CallResult();
                using (var tx = Conn.BeginTransaction())
                {
                    using (var cmd = new NpgsqlCommand(sql.ToString(), Conn, tx))
                    {
                        cmd.Parameters.AddRange(cmdParams.ToArray());
                        if (isVoid) cmd.ExecuteNonQuery();
                        else
                        {
                            ReadResult first;
                            using (var rd = cmd.ExecuteReader()) first = ReadSet(rd);
                            var cursors = new List<string>();
                            bool allCursors = first.Types.Length > 0 && Enumerable.Range(0, first.Names.Length).All(i => first.PgTypes[i] == "refcursor");
                            bool outputRow = !retSet && args.Any(a => a.Mode == "o" || a.Mode == "b");
                            if (allCursors)
                            {
                                foreach (var row in first.Set.Rows)
                                    foreach (var v in row) if (!(v is DBNull)) cursors.Add((string)v);
                            }
                            else if (outputRow)
                            {
                                var row = first.Set.Rows.FirstOrDefault();
                                for (int i = 0; row != null && i < first.Names.Length; i++)
                                {
                                    if (first.PgTypes[i] == "refcursor") { if (!(row[i] is DBNull)) cursors.Add((string)row[i]); }
                                    else if (first.Names[i] == "rowcount") res.RowCount = row[i] is DBNull ? -1 : Convert.ToInt64(row[i], CultureInfo.InvariantCulture);
                                    else res.Outputs[first.Names[i]] = row[i];
                                }
                            }
                            else res.Sets.Add(first.Set);

                            foreach (var cursor in cursors)
                                using (var fetch = new NpgsqlCommand("FETCH ALL FROM " + Quote(cursor), Conn, tx))
                                using (var rd = fetch.ExecuteReader())
                                    res.Sets.Add(ReadSet(rd).Set);
                        }
                    }
                    tx.Commit();
                }
                return res;
            });
        }

        /// <summary>Runs a SQL batch, or the statement of sp_executesql with its @name parameters.</summary>
        public CallResult RunSql(string tsql, List<RpcParam> ps)
        {
            return Guard(() =>
            {
                var res = new CallResult();
                using (var cmd = new NpgsqlCommand(TranslateNames(tsql), Conn))
                {
                    if (ps != null)
                        foreach (var p in ps) cmd.Parameters.Add(ToParameter(p, p.Name));
                    using (var rd = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (rd.FieldCount > 0) res.Sets.Add(ReadSet(rd).Set);
                        } while (rd.NextResult());
                        res.RowCount = rd.RecordsAffected;
                    }
                }
                return res;
            });
        }

        CallResult Guard(Func<CallResult> work)
        {
            try
            {
                return work();
            }
            catch (PostgresException e)
            {
                throw Map(e);
            }
            catch (NpgsqlException e)
            {
                Reset();
                throw new SqlError(50000, 16, "Repository database (PostgreSQL) unavailable: " + e.Message);
            }
            catch (InvalidCastException e)
            {
                throw new SqlError(245, 16, e.Message);
            }
        }

        static SqlError Map(PostgresException e)
        {
            string st = e.SqlState ?? "";
            if (st.Length == 5 && st.StartsWith("MS") && byte.TryParse(st.Substring(2), out byte cls))
                return new SqlError(50000, cls, e.MessageText);
            switch (st)
            {
                // Every unique violation becomes 2627, including one raised by a unique index, for
                // which SQL Server reports 2601 instead.
                case "23505": return new SqlError(2627, 14, e.MessageText);
                case "23503": case "23514": return new SqlError(547, 16, e.MessageText);
                case "23502": return new SqlError(515, 16, e.MessageText);
                case "42P01": return new SqlError(208, 16, e.MessageText);
                case "42703": return new SqlError(207, 16, e.MessageText);
                case "42883": return new SqlError(4121, 16, e.MessageText);
                case "42601": return new SqlError(102, 15, e.MessageText);
                case "40P01": return new SqlError(1205, 13, e.MessageText);
            }
            // Every remaining data exception becomes 245, including division by zero (SQLSTATE
            // 22012), for which SQL Server raises 8134.
            if (st.StartsWith("22")) return new SqlError(245, 16, e.MessageText);
            return new SqlError(50000, 16, e.MessageText);
        }

        /// <summary>A parameter value for PostgreSQL: text goes as an untyped literal so PostgreSQL converts it
        /// to whatever the context needs (as SQL Server converts implicitly); NULLs go untyped too.</summary>
        static NpgsqlParameter ToParameter(RpcParam p, string name)
        {
            var np = name == null ? new NpgsqlParameter() : new NpgsqlParameter { ParameterName = name };
            object v = p.Value;
            if (v is DBNull || p.Type.IsText)
            {
                np.NpgsqlDbType = NpgsqlDbType.Unknown;
                np.Value = v;
                return np;
            }
            if (v is DateTimeOffset dto) v = dto.ToUniversalTime();
            np.Value = v;
            return np;
        }

        sealed class ReadResult
        {
            public ResultSet Set;
            public string[] Names => Set.Names;
            public TdsType[] Types => Set.Types;
            public string[] PgTypes;
        }

        static ReadResult ReadSet(NpgsqlDataReader rd)
        {
            int n = rd.FieldCount;
            var set = new ResultSet { Names = new string[n], Types = new TdsType[n] };
            var pgTypes = new string[n];
            var clr = new Type[n];
            for (int i = 0; i < n; i++)
            {
                set.Names[i] = rd.GetName(i);
                pgTypes[i] = rd.GetDataTypeName(i);
                clr[i] = rd.GetFieldType(i);
            }
            var scales = new int[n];
            while (rd.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    object v = rd.IsDBNull(i) ? DBNull.Value : rd.GetValue(i);
                    // A numeric column is described with the largest scale among its rows (values
                    // 1.5 and 2.125 give 3, and no rows give 0), whereas SQL Server describes a
                    // column by its declared scale.
                    if (v is decimal d) scales[i] = Math.Max(scales[i], (decimal.GetBits(d)[3] >> 16) & 0xFF);
                    row[i] = v;
                }
                set.Rows.Add(row);
            }
            for (int i = 0; i < n; i++) set.Types[i] = TdsType.ForClr(clr[i], pgTypes[i], scales[i]);
            return new ReadResult { Set = set, PgTypes = pgTypes };
        }

        static void SplitName(string procedure, out string schema, out string name, out string shownName)
        {
            var parts = new List<string>();
            var cur = new StringBuilder();
            for (int i = 0; i < procedure.Length; i++)
            {
                char c = procedure[i];
                if (c == '[')
                {
                    int end = procedure.IndexOf(']', i + 1);
                    if (end < 0) end = procedure.Length;
                    cur.Append(procedure, i + 1, end - i - 1);
                    i = end;
                }
                else if (c == '.') { parts.Add(cur.ToString()); cur.Clear(); }
                else if (c != '"') cur.Append(c);
            }
            parts.Add(cur.ToString());
            shownName = parts[parts.Count - 1].Trim();
            name = shownName.ToLowerInvariant();
            // Only the last two parts are kept, so a database part in db.sch.p is dropped and
            // sch.p runs in the one repository database, where SQL Server would run the procedure
            // of that database.
            schema = parts.Count > 1 && parts[parts.Count - 2].Trim().Length > 0 ? parts[parts.Count - 2].Trim().ToLowerInvariant() : "dbo";
        }

        static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        /// <summary>[name] → name when it is a plain identifier (PostgreSQL folds it to lower case), else a
        /// lower-cased quoted identifier. String literals and comments are left alone.</summary>
        public static string TranslateNames(string sql)
        {
            var sb = new StringBuilder(sql.Length);
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"')
                {
                    int end = i + 1;
                    while (end < sql.Length && !(sql[end] == c && (end + 1 >= sql.Length || sql[end + 1] != c))) end += sql[end] == c ? 2 : 1;
                    end = Math.Min(end, sql.Length - 1);
                    sb.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    int end = sql.IndexOf('\n', i);
                    if (end < 0) end = sql.Length - 1;
                    sb.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sql.Length - 1 : end + 1;
                    sb.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '[')
                {
                    var name = new StringBuilder();
                    int j = i + 1;
                    for (; j < sql.Length; j++)
                    {
                        if (sql[j] == ']')
                        {
                            if (j + 1 < sql.Length && sql[j + 1] == ']') { name.Append(']'); j++; continue; }
                            break;
                        }
                        name.Append(sql[j]);
                    }
                    string n = name.ToString();
                    bool plain = n.Length > 0 && (char.IsLetter(n[0]) || n[0] == '_') && n.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
                    sb.Append(plain ? n : Quote(n.ToLowerInvariant()));
                    i = j;
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
