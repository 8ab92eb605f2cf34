/*
 * Wraps one Oracle connection per instance and runs SQL text or stored procedures on it, returning
 * readers, DataSets, affected-row counts or nothing. Each query method opens the shared connection
 * when needed and stores its command in the shared cmd field, replacing the previous one. Callers
 * can bracket work with Trans_Begin and Trans_Commit or Trans_Rollback, which close the connection
 * afterwards. A static helper reads the web session's theme name.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;
using System.Data.SqlClient;
using System.Web;

public class operation
{
    /// <summary>
    /// Created by the constructor and reused by every method until closecon disposes it or unset
    /// drops it.
    /// </summary>
    private OracleConnection con;
    private OracleCommand cmd;
    /// <summary>
    /// Set only by Trans_Begin; Trans_Commit and Trans_Rollback need it to be set first.
    /// </summary>
    private OracleTransaction trans;

    public string ConnectionString = " USER ID=APPUSER; PASSWORD=<password>; DATA SOURCE=TLOG;";
    
    public operation()
    {
        con = new OracleConnection(ConnectionString);
    }
    
    public operation(string ConnStr)
    {
        con = new OracleConnection(ConnStr);
    }

    public void Trans_Begin()
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        trans = con.BeginTransaction();
    }

    public void open_con()
    {
        if (con.State != ConnectionState.Open)
            con.Open();
    }

    public void Trans_Commit()
    {
        trans.Commit();
        con.Close();
    }

    public void Trans_Rollback()
    {
        trans.Rollback();
        con.Close();
    }

    public void closecon()
    {
        con.Close();
        con.Dispose();
    }

    /// <summary>
    /// Fill opens a closed connection itself and closes it again, so no explicit open is needed;
    /// rows go to table "Cns".
    /// </summary>
    public DataSet DTSET(string sqlst)
    {
        DataSet DS = new DataSet();
        OracleDataAdapter DA = new OracleDataAdapter(sqlst, con);
        DA.Fill(DS, "Cns");
        return DS;
    }

    /// <summary>
    /// The reader keeps the connection open and busy; the caller must close the reader and then
    /// call closecon.
    /// </summary>
    public OracleDataReader datadisp(string sqlst)
    {
            if (con.State != ConnectionState.Open)
            {
                con.Open(); //open the DB
            }
            cmd = new OracleCommand(sqlst, con);
            return cmd.ExecuteReader();
        
    }

    /// <summary>
    /// Returns ExecuteNonQuery's affected-row count widened to double, e.g. an update touching 3
    /// rows returns 3.0.
    /// </summary>
    public double sqeditNumRow(string sqin)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(sqin, con);
        return cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// sqinsert, sqedit and sqdelete have the same body; the verb is decided entirely by the SQL
    /// text passed in.
    /// </summary>
    public void sqinsert(string sqin)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(sqin, con);
        cmd.ExecuteNonQuery();
    }

    public void sqedit(string sqin)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(sqin, con);
        cmd.ExecuteNonQuery();
    }

    public void sqdelete(string sqin)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(sqin, con);
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Drops the references without closing; any later call on this instance throws
    /// NullReferenceException.
    /// </summary>
    public void unset()
    {
        cmd = null;
        con = null;
    }

    /// <summary>
    /// Parameters are added in array order; after ExecuteNonQuery any output parameter values can
    /// be read from the caller's own array objects.
    /// </summary>
    public void ProcedureExec(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        cmd.ExecuteNonQuery();
        
        cmd.Dispose();
    }

    public OracleDataReader ProcGetData(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        return cmd.ExecuteReader() ;
    }

    /// <summary>
    /// The last element of Param must be the ref-cursor output parameter; with an empty array the
    /// index Param.Length-1 is -1 and the lookup fails.
    /// </summary>
    public DataSet ProcGetDataSet(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        OracleDataAdapter da = new OracleDataAdapter(cmd);
        // The procedure must run first so the cursor output value exists before Fill reads rows
        // from it.
        cmd.ExecuteNonQuery();
        DataSet ds = new DataSet();
        da.Fill(ds, ((OracleRefCursor)cmd.Parameters[Param.Length-1].Value));
        cmd.Dispose();
        return ds;
    }

    /// <summary>
    /// Only a Closed connection is reopened here, unlike the other methods, which reopen on any
    /// state other than Open.
    /// </summary>
    public void ProcExecNoParam(string sqin)
    {
        if (con.State == ConnectionState.Closed)
            con.Open();
        cmd = new OracleCommand(sqin, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }

    public void QueryParamExec(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }

    /// <summary>
    /// Returns the affected-row count, or -1 from ExecuteNonQuery for statements that report no
    /// rows.
    /// </summary>
    public int QueryParamExecReturn(string SqlStr, OracleParameter[] Param)
    {
        int rtn = 0;
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        rtn = cmd.ExecuteNonQuery();
        cmd.Dispose();
        return rtn;
    }

    public DataSet QueryParamExecGetDataSet(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        OracleDataAdapter da = new OracleDataAdapter(cmd);

        // The statement runs here and runs again when Fill executes the same command, whose rows
        // land in table "DEV".
        cmd.ExecuteNonQuery();
        DataSet ds = new DataSet();
        da.Fill(ds, "DEV");
        cmd.Dispose();
        return ds;
    }

    /// <summary>
    /// Like datadisp, the returned reader holds the connection open until the caller closes it.
    /// </summary>
    public OracleDataReader QueryParamExecGetData(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        return cmd.ExecuteReader();
    }

    /// <summary>
    /// Returns the session's "Themes" value as a string, or "Standard" when that entry is null;
    /// outside a web request HttpContext.Current is null and the exception is thrown on to the
    /// caller.
    /// </summary>
    public static string GetCurrentTheme()
    {
        try
        {
            if (HttpContext.Current.Session["Themes"] != null)
                return HttpContext.Current.Session["Themes"].ToString();
            else
                return "Standard";
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}
