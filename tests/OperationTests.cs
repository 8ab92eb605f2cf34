/*
 * Exercises operation against the local database: each test gets a fresh instance, whose
 * constructor recreates t_item's rows and the three functions, then drives one group of members
 * and checks rows read back through DTSET or a reader. Stored procedures, parameters and cursors
 * go through the Oracle client classes, so parameters bind by name and procedure rows arrive in a
 * table named after the cursor parameter. The last test swaps HttpContext.Current to check how the
 * theme is read from the session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Oracle.DataAccess.Client;
using Xunit;

// Each test starts from the rows (1, one), (2, two) in t_item.
public class OperationTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so no test sees another's connection or
    /// transaction.
    /// </summary>
    private readonly operation db = new operation();

    /// <summary>
    /// The table comes first because RETURNS SETOF t_item needs its row type; the delete and insert
    /// reset the data even when the table already exists.
    /// </summary>
    public OperationTests()
    {
        db.sqedit("CREATE TABLE IF NOT EXISTS t_item (id int, name varchar(20))");
        db.sqdelete("DELETE FROM t_item");
        db.sqinsert("INSERT INTO t_item VALUES (1, 'one'), (2, 'two')");
        db.sqedit("CREATE OR REPLACE FUNCTION item_add(p_id int, p_name varchar) RETURNS void AS 'INSERT INTO t_item VALUES (p_id, p_name)' LANGUAGE sql");
        db.sqedit("CREATE OR REPLACE FUNCTION item_clear() RETURNS void AS 'DELETE FROM t_item' LANGUAGE sql");
        db.sqedit("CREATE OR REPLACE FUNCTION item_list(p_min int) RETURNS SETOF t_item AS 'SELECT * FROM t_item WHERE id >= p_min ORDER BY id' LANGUAGE sql");
    }

    private static OracleParameter In(string name, object value)
    {
        // Int values get Int32 and all others Varchar2; the shown client binds by name through the
        // value alone.
        return new OracleParameter(name, value is int ? OracleDbType.Int32 : OracleDbType.Varchar2, value, ParameterDirection.Input);
    }

    private string Names()
    {
        var names = new List<string>();
        foreach (DataRow row in db.DTSET("SELECT name FROM t_item ORDER BY id").Tables["Cns"].Rows)
            names.Add((string)row["name"]);
        // With no rows this returns an empty string, which the procedure test relies on after
        // item_clear.
        return string.Join(",", names);
    }

    [Fact]
    public void Connects_with_default_and_given_connection_string()
    {
        db.open_con();
        // The test expects a second open on an already open connection not to throw.
        db.open_con();
        db.closecon();
        // Lower-case keys, spaces and the trailing semicolon are accepted: keys are trimmed and
        // upper-cased, and the empty last part matches no key.
        var given = new operation(" user id=APPUSER; password=<password>; data source=TLOG;");
        given.open_con();
        given.closecon();
        // ThrowsAny because the failed login surfaces as the database driver's own exception type.
        Assert.ThrowsAny<Exception>(() => new operation("USER ID=APPUSER; PASSWORD=wrong; DATA SOURCE=TLOG;").open_con());
    }

    [Fact]
    public void Misuse_throws()
    {
        // Trans_Commit before any Trans_Begin is expected to throw a NullReferenceException.
        Assert.Throws<NullReferenceException>(() => db.Trans_Commit());
        db.closecon();
        // After closecon the connection counts as disposed, so later commands throw rather than
        // reopen it.
        Assert.Throws<ObjectDisposedException>(() => db.sqedit("SELECT 1"));
        db.unset();
        Assert.Throws<NullReferenceException>(() => db.open_con());
    }

    [Fact]
    public void DTSET_fills_table_Cns()
    {
        Assert.Equal("one,two", Names());
    }

    [Fact]
    public void Datadisp_reads_rows()
    {
        OracleDataReader dr = db.datadisp("SELECT id, name FROM t_item ORDER BY id");
        Assert.True(dr.Read());
        Assert.Equal(1, dr[0]);
        Assert.Equal("one", dr["NAME"]);
        dr.Close();
    }

    [Fact]
    public void Plain_sql_changes_rows()
    {
        db.sqinsert("INSERT INTO t_item VALUES (3, 'three')");
        // Rows 2 and 3 match id >= 2, hence 2.
        Assert.Equal(2, db.sqeditNumRow("UPDATE t_item SET name = 'big' WHERE id >= 2"));
        db.sqedit("UPDATE t_item SET name = 'uno' WHERE id = 1");
        db.sqdelete("DELETE FROM t_item WHERE id = 3");
        Assert.Equal("uno,big", Names());
    }

    [Fact]
    public void Commit_keeps_and_rollback_undoes_changes()
    {
        db.Trans_Begin();
        db.sqdelete("DELETE FROM t_item WHERE id = 1");
        // DTSET runs inside the transaction and leaves its connection open for the rollback.
        Assert.Equal("two", Names());
        db.Trans_Rollback();
        Assert.Equal("one,two", Names());
        db.Trans_Begin();
        db.sqdelete("DELETE FROM t_item WHERE id = 1");
        db.Trans_Commit();
        Assert.Equal("two", Names());
    }

    [Fact]
    public void Runs_stored_procedures()
    {
        db.ProcedureExec("item_add", new[] { In("p_id", 3), In("p_name", "three") });
        Assert.Equal("one,two,three", Names());
        db.ProcExecNoParam("item_clear");
        Assert.Equal("", Names());
    }

    [Fact]
    public void Reads_stored_procedure_rows()
    {
        var cursor = new OracleParameter("p_rows", OracleDbType.RefCursor, null, ParameterDirection.Output);
        OracleDataReader dr = db.ProcGetData("item_list", new[] { In("p_min", 2), cursor });
        Assert.True(dr.Read());
        Assert.Equal("two", dr["name"]);
        dr.Close();
        // p_min 1 returns ids 1 and 2 in order, so Rows[1] is two; the reused cursor parameter
        // names the table p_rows.
        DataSet ds = db.ProcGetDataSet("item_list", new[] { In("p_min", 1), cursor });
        Assert.Equal("two", ds.Tables["p_rows"].Rows[1]["name"]);
    }

    [Fact]
    public void Runs_parameterised_statements()
    {
        db.QueryParamExec("INSERT INTO t_item VALUES (:id, :name)", new[] { In("id", 3), In("name", "three") });
        // No WHERE clause, so all three rows change.
        Assert.Equal(3, db.QueryParamExecReturn("UPDATE t_item SET name = :name", new[] { In("name", "x") }));
        Assert.Equal("x,x,x", Names());
    }

    [Fact]
    public void Reads_parameterised_queries()
    {
        DataSet ds = db.QueryParamExecGetDataSet("SELECT name FROM t_item WHERE id = :id", new[] { In("id", 2) });
        Assert.Equal("two", ds.Tables["DEV"].Rows[0]["name"]);
        OracleDataReader dr = db.QueryParamExecGetData("SELECT name FROM t_item WHERE id = :id", new[] { In("id", 1) });
        Assert.True(dr.Read());
        Assert.Equal("one", dr["name"]);
        dr.Close();
    }

    [Fact]
    public void GetCurrentTheme_reads_the_session()
    {
        HttpContext.Current = null;
        Assert.Throws<NullReferenceException>(() => operation.GetCurrentTheme());
        var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = context;
        Assert.Equal("Standard", operation.GetCurrentTheme());
        context.Session["Themes"] = "Dark";
        Assert.Equal("Dark", operation.GetCurrentTheme());
    }
}
