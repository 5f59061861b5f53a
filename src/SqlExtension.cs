/*
 * Holds one connection shared by the whole program and runs SQL text over it. GetBrokerStatus must
 * succeed first: it opens the connection from the "NRAR" connection string and records its data
 * source in frmMain. StaticSelect and StaticInsert then reuse myConnection.
 */
namespace NRAR.RestAPI.Server
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.OracleClient;

    public static class SqlExtension
    {
        public static OracleConnection myConnection;

        public static bool GetBrokerStatus()
        {
            try
            {
                myConnection = new OracleConnection(ConfigurationManager.ConnectionStrings["NRAR"].ConnectionString);
                myConnection.Open();
                frmMain.myServiceName = myConnection.DataSource;
                return true;
            }
            catch (Exception e)
            {
                // Failures here are logged and turned into false, while StaticSelect and
                // StaticInsert let exceptions reach their caller.
                frmMain.log(e.ToString());
                return false;
            }
        }

        public static DataSet StaticSelect(string sql)
        {
            DataSet ds = new DataSet();
            new OracleDataAdapter(new OracleCommand(sql, myConnection)).Fill(ds);
            return ds;
        }

        public static int StaticInsert(string sql)
        {
            using (OracleCommand command = new OracleCommand(sql, myConnection))
            {
                // Returns the number of rows affected, for example 1 when an UPDATE matches one
                // row.
                return command.ExecuteNonQuery();
            }
        }
    }
}
