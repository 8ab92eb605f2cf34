// Stand-in for Oracle's ODP.NET client (Oracle.DataAccess), which can't be had here: only the members
// that operation and its callers use, each handing its work on to the local PostgreSQL through Npgsql.
// DATA SOURCE names the database, as a TNS alias would; a stored procedure is a PostgreSQL function.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;
using Oracle.DataAccess.Types;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType { Int32, Varchar2, RefCursor }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Pg;

        public OracleConnection(string connectionString)
        {
            var pg = new NpgsqlConnectionStringBuilder { Host = "localhost" };
            foreach (string part in connectionString.Split(';'))
            {
                string[] pair = part.Split(new[] { '=' }, 2);
                string value = pair.Length == 2 ? pair[1].Trim() : null;
                switch (pair[0].Trim().ToUpperInvariant())
                {
                    case "USER ID": pg.Username = value; break;
                    case "PASSWORD": pg.Password = value; break;
                    case "DATA SOURCE": pg.Database = value; break;
                }
            }
            Pg = new NpgsqlConnection(pg.ConnectionString);
        }

        public ConnectionState State { get { return Pg.State; } }
        public void Open() { Pg.Open(); }
        public void Close() { Pg.Close(); }
        public void Dispose() { Pg.Dispose(); }

        // Npgsql runs every command of the connection inside its open transaction.
        public OracleTransaction BeginTransaction() { return new OracleTransaction(Pg.BeginTransaction()); }
    }

    public class OracleTransaction
    {
        private readonly NpgsqlTransaction pg;
        internal OracleTransaction(NpgsqlTransaction pg) { this.pg = pg; }
        public void Commit() { pg.Commit(); }
        public void Rollback() { pg.Rollback(); }
    }

    public class OracleParameter
    {
        public string ParameterName;
        public OracleDbType OracleDbType;
        public object Value;
        public ParameterDirection Direction;

        public OracleParameter(string name, OracleDbType type, object value, ParameterDirection direction)
        {
            ParameterName = name;
            OracleDbType = type;
            Value = value;
            Direction = direction;
        }
    }

    public class OracleCommand : IDisposable
    {
        private readonly OracleConnection con;
        public string CommandText;
        public CommandType CommandType = CommandType.Text;
        public List<OracleParameter> Parameters = new List<OracleParameter>();

        public OracleCommand(string commandText, OracleConnection con)
        {
            CommandText = commandText;
            this.con = con;
        }

        // Binds the input parameters by name (:name in text); a stored procedure becomes a call of the
        // function, its inputs in the order of Parameters. Output parameters are not passed.
        internal NpgsqlCommand Build()
        {
            var inputs = Parameters.Where(p => p.Direction == ParameterDirection.Input).ToList();
            var pg = new NpgsqlCommand(CommandText, con.Pg);
            foreach (var p in inputs)
                pg.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
            if (CommandType == CommandType.StoredProcedure)
                pg.CommandText = "SELECT * FROM " + CommandText + "(" + string.Join(", ", inputs.Select(p => "@" + p.ParameterName)) + ")";
            return pg;
        }

        // The rows of a function with a ref cursor output are that cursor: they become its Value.
        public int ExecuteNonQuery()
        {
            var cursor = Parameters.Find(p => p.OracleDbType == OracleDbType.RefCursor);
            using (var pg = Build())
            {
                if (cursor == null)
                    return pg.ExecuteNonQuery();
                var table = new DataTable(cursor.ParameterName);
                using (var reader = pg.ExecuteReader())
                    table.Load(reader);
                cursor.Value = new OracleRefCursor(table);
                return -1;
            }
        }

        public OracleDataReader ExecuteReader() { return new OracleDataReader(Build().ExecuteReader()); }

        // Nothing is held between executions.
        public void Dispose() { }
    }

    public class OracleDataReader
    {
        private readonly NpgsqlDataReader pg;
        internal OracleDataReader(NpgsqlDataReader pg) { this.pg = pg; }
        public bool Read() { return pg.Read(); }
        public object this[string name] { get { return pg[name]; } }
        public object this[int ordinal] { get { return pg[ordinal]; } }
        public void Close() { pg.Close(); }
    }

    // Fill(DataSet, string) opens a closed connection and closes it again, and leaves an open one open.
    public class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(string sql, OracleConnection con) { SelectCommand = new NpgsqlCommand(sql, con.Pg); }
        public OracleDataAdapter(OracleCommand cmd) { SelectCommand = cmd.Build(); }

        // The cursor's rows go into a table named after its parameter.
        public void Fill(DataSet ds, OracleRefCursor cursor) { ds.Merge(cursor.Table); }
    }
}

namespace Oracle.DataAccess.Types
{
    public class OracleRefCursor
    {
        internal readonly DataTable Table;
        internal OracleRefCursor(DataTable table) { Table = table; }
    }
}
