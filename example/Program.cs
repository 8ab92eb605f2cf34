// Shows operation in use against the TLOG database of stubs/tlog.sh; each run starts from the same rows.
using System;
using System.Data;
using Oracle.DataAccess.Client;

class Program
{
    static void Main()
    {
        var db = new operation();
        db.sqedit("CREATE TABLE IF NOT EXISTS fruit (id int, name varchar(20))");
        // RETURNS SETOF fruit needs the table's row type, so the table is created first.
        db.sqedit("CREATE OR REPLACE FUNCTION fruit_list() RETURNS SETOF fruit AS 'SELECT * FROM fruit ORDER BY id' LANGUAGE sql");
        db.sqdelete("DELETE FROM fruit");
        string[] names = { "apple", "pear", "plum" };
        // Ids run from 1 to 3, i + 1 for each name, bound by name to :id and :name.
        for (int i = 0; i < names.Length; i++)
            db.QueryParamExec("INSERT INTO fruit VALUES (:id, :name)", new[] {
                new OracleParameter("id", OracleDbType.Int32, i + 1, ParameterDirection.Input),
                new OracleParameter("name", OracleDbType.Varchar2, names[i], ParameterDirection.Input) });
        // Row 3, plum, becomes cherry, so both prints show apple, pear, cherry.
        db.sqedit("UPDATE fruit SET name = 'cherry' WHERE id = 3");
        Print(db.DTSET("SELECT id, name FROM fruit ORDER BY id").Tables["Cns"]);
        // The output cursor is not passed to the function; its rows come back as a table named
        // fruit_rows, which the next line reads.
        var cursor = new OracleParameter("fruit_rows", OracleDbType.RefCursor, null, ParameterDirection.Output);
        Print(db.ProcGetDataSet("fruit_list", new[] { cursor }).Tables["fruit_rows"]);
        db.closecon();
    }

    static void Print(DataTable table)
    {
        Console.WriteLine(table.TableName + ":");
        foreach (DataRow row in table.Rows)
            Console.WriteLine("  " + row["id"] + " " + row["name"]);
    }
}
