/*
 * Runs stored procedures on the three databases named in Web.config's connection strings DB1,
 * DB2 and DB3. Each call opens the connection it is given and closes it when done; output
 * parameters stay readable on the caller's SqlParameter objects.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace LEDContext
{
    public class SqlHelper
    {
        public static SqlConnection GetConnection()
        {
            return new SqlConnection(ConfigurationManager.ConnectionStrings["DB1"].ConnectionString);
        }

        public static SqlConnection GetConnection2()
        {
            return new SqlConnection(ConfigurationManager.ConnectionStrings["DB2"].ConnectionString);
        }

        public static SqlConnection GetConnection3()
        {
            return new SqlConnection(ConfigurationManager.ConnectionStrings["DB3"].ConnectionString);
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            using (connection)
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, parameters))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            using (connection)
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, parameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        // A parameter whose Value is null would be left out of the call: it goes as DBNull.
        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection) { CommandType = commandType };
            foreach (SqlParameter parameter in parameters)
            {
                if (parameter.Value == null)
                {
                    parameter.Value = DBNull.Value;
                }
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
