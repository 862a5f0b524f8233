/*
 * Every public method hands its procedure name or SQL text, with a command type and any
 * parameters, to one private runner: ExecuteNonQuery, ExecuteReader, FillDataSet, or a scalar read
 * written inline. Each runner gets a fresh connection from OpenConnection and a command from
 * BuildCommand. All runners but ExecuteReader close their connection before returning. The
 * reader's connection passes to whoever closes the reader. The class has no fields, so no state
 * carries from one call to the next.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    /// <summary>
    /// Runs stored procedures and SQL text against the database named by the Connection_String
    /// app setting. Every call opens its own connection; a reader is handed back with
    /// CommandBehavior.CloseConnection, so closing the reader closes its connection, and a reader
    /// left open does not block the next call.
    /// </summary>
    public class DBAccess
    {
        public DBAccess()
        {
        }

        /// <summary>
        /// Each call gets a new, already open connection that the caller owns; every runner below
        /// either disposes it or hands it to a reader.
        /// </summary>
        private static SqlConnection OpenConnection()
        {
            SqlConnection connection = new SqlConnection(ConfigurationSettings.AppSettings["Connection_String"]);
            connection.Open();
            return connection;
        }

        private static SqlCommand BuildCommand(SqlConnection connection, string text, CommandType type, SqlParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(text, connection);
            command.CommandType = type;
            // The SQL text methods pass null here, which adds no parameters.
            if (parameters != null)
            {
                foreach (SqlParameter parameter in parameters)
                {
                    // Some callers write a name with a trailing blank ("@MARITAL_STATUS ").
                    parameter.ParameterName = parameter.ParameterName.Trim();
                    // The trim above renames the caller's own parameter object. A SqlParameter can
                    // belong to only one command's collection at a time, so reusing an object
                    // still held by another command throws; callers should build fresh parameters
                    // for each call.
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        private static int ExecuteNonQuery(string text, CommandType type, SqlParameter[] parameters)
        {
            // The using block disposes the connection even when the command throws.
            using (SqlConnection connection = OpenConnection())
            {
                return BuildCommand(connection, text, type, parameters).ExecuteNonQuery();
            }
        }

        private static SqlDataReader ExecuteReader(string text, CommandType type, SqlParameter[] parameters)
        {
            SqlConnection connection = OpenConnection();
            // The connection cannot sit in a using block, because the reader needs it open after
            // this method returns. If building or executing fails, no reader exists to close it,
            // so the catch closes it and rethrows the original exception.
            try
            {
                return BuildCommand(connection, text, type, parameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        private static DataSet FillDataSet(string text, CommandType type, SqlParameter[] parameters)
        {
            using (SqlConnection connection = OpenConnection())
            {
                DataSet dataSet = new DataSet();
                // Fill leaves an already open connection open, and the using block closes it. Each
                // result set the command returns becomes its own table, in order.
                new SqlDataAdapter(BuildCommand(connection, text, type, parameters)).Fill(dataSet);
                return dataSet;
            }
        }

        private static DataTable FirstTable(DataSet dataSet)
        {
            // A command that selects nothing yields no table, so callers get an empty table with
            // no columns instead of null and can read Rows without checking.
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
        }

        public void RunSP(string procName, params SqlParameter[] parameters)
        {
            // The count of affected rows is dropped here; RunActionQuery returns it, but only for
            // SQL text.
            ExecuteNonQuery(procName, CommandType.StoredProcedure, parameters);
        }

        public SqlDataReader RunSPReturnDR(string procName, params SqlParameter[] parameters)
        {
            return ExecuteReader(procName, CommandType.StoredProcedure, parameters);
        }

        public DataSet RunSPReturnDataSet(string procName, params SqlParameter[] parameters)
        {
            return FillDataSet(procName, CommandType.StoredProcedure, parameters);
        }

        public DataTable RunSPReturnDataTable(string procName, params SqlParameter[] parameters)
        {
            return FirstTable(FillDataSet(procName, CommandType.StoredProcedure, parameters));
        }

        /// <summary>
        /// The first column of the first row the procedure selects, or 0 when it selects none.
        /// </summary>
        public int RunSPReturnInteger(string procName, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = OpenConnection())
            {
                object value = BuildCommand(connection, procName, CommandType.StoredProcedure, parameters).ExecuteScalar();
                // ExecuteScalar gives null when no row comes back and DBNull when the first cell
                // is NULL; both become 0, so a result of 0 does not tell an empty result from a
                // real zero. A decimal 3.7 converts to 4, and text that is not a number throws.
                return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Adds the int OUTPUT parameter outputParamName and returns the value the procedure sets.
        /// </summary>
        public int RunSPReturnValue(string procName, string outputParamName, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = OpenConnection())
            {
                SqlCommand command = BuildCommand(connection, procName, CommandType.StoredProcedure, parameters);
                // The output parameter is added after BuildCommand has run, so its name is not
                // trimmed and must match the procedure's declaration exactly, including the @.
                SqlParameter output = command.Parameters.Add(outputParamName, SqlDbType.Int);
                output.Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                // A procedure that never assigns the output leaves it DBNull, which reads as 0.
                return output.Value == DBNull.Value ? 0 : Convert.ToInt32(output.Value);
            }
        }

        public void RunSQL(string sql)
        {
            ExecuteNonQuery(sql, CommandType.Text, null);
        }

        public int RunActionQuery(string sql)
        {
            // ExecuteNonQuery reports -1 when the statement is not an INSERT, UPDATE or DELETE, or
            // when row counts are switched off.
            return ExecuteNonQuery(sql, CommandType.Text, null);
        }

        public SqlDataReader RunSQLReturnDR(string sql)
        {
            return ExecuteReader(sql, CommandType.Text, null);
        }

        public DataSet RunSQLReturnDS(string sql)
        {
            return FillDataSet(sql, CommandType.Text, null);
        }

        public DataTable RunSQLReturnDataTable(string sql)
        {
            return FirstTable(FillDataSet(sql, CommandType.Text, null));
        }

        /// <summary>
        /// The count that a SELECT COUNT(...) query returns, or 0 when it returns no row.
        /// </summary>
        public int RunSQLReturnRecordCount(string sql)
        {
            using (SqlConnection connection = OpenConnection())
            {
                object value = BuildCommand(connection, sql, CommandType.Text, null).ExecuteScalar();
                return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
            }
        }
    }
}
