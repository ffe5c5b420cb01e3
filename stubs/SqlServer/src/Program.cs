// Stands in for SQL Server (the repository database server of the core services): a TDS 7.4 listener on
// 127.0.0.1 that System.Data.SqlClient talks to, handing every call on to PostgreSQL through Npgsql.
//
// Usage: SqlServerStandIn --port 14330 --database MelretroCWFRepository --user sa --pg "<Npgsql connection string>"
// The password of the SQL login comes from --password or the environment variable SQLSERVER_STANDIN_PASSWORD;
// every option also falls back to SQLSERVER_STANDIN_PORT / _DATABASE / _USER / _PG.
// What it speaks: PRELOGIN (answered ENCRYPT_NOT_SUP, so everything stays clear text), LOGIN7 with one SQL
// login, SQL batches, RPC calls of stored procedures and sp_executesql, the RESETCONNECTION bit of pooled
// connections, result sets, output parameters, row counts and errors. How a call maps onto PostgreSQL is
// written at the top of sql/schema.sql and in PgBackend.cs.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    sealed class Config
    {
        public int Port;
        public string User;
        public string Password;
        public string Database;
        public string PgConnectionString;
    }

    static class Program
    {
        static int Main(string[] args)
        {
            var cfg = new Config
            {
                Port = int.Parse(Option(args, "--port", "SQLSERVER_STANDIN_PORT") ?? "14330"),
                User = Option(args, "--user", "SQLSERVER_STANDIN_USER") ?? "sa",
                Password = Option(args, "--password", "SQLSERVER_STANDIN_PASSWORD"),
                Database = Option(args, "--database", "SQLSERVER_STANDIN_DATABASE") ?? "MelretroCWFRepository",
                PgConnectionString = Option(args, "--pg", "SQLSERVER_STANDIN_PG"),
            };
            if (cfg.Password == null || cfg.PgConnectionString == null)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn --port N --database NAME --user LOGIN --pg NPGSQL-CONNECTION-STRING (password: --password or SQLSERVER_STANDIN_PASSWORD)");
                return 2;
            }

            var listener = new TcpListener(IPAddress.Loopback, cfg.Port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0} (database {1}, login {2})", cfg.Port, cfg.Database, cfg.User);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var session = new TdsSession(client, cfg);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        static string Option(string[] args, string name, string env)
        {
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == name) return args[i + 1];
            return Environment.GetEnvironmentVariable(env);
        }
    }
}
