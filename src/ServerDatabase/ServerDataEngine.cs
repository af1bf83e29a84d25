using System;
using System.Data.SqlClient;
using System.Data;

namespace RalreRix.ServerDatabase
{
    /// <summary>
    /// Runs ADO.NET queries directly against SQL Server using SQL authentication built from the
    /// four connection properties. Failures are not thrown; they are stored in LastException and
    /// signalled by the return value.
    /// </summary>
    public class ServerDataEngine
    {
        private string Server_;
        private string DatabaseName_;
        private string UserName_;
        private string Password_;
        private Exception LastException_;

        /// <summary>
        /// Retrieves of sets the database server address.
        /// </summary>
        public string Server
        {
            get { return Server_; }
            set { Server_ = value; }
        }

        /// <summary>
        /// Retrieves or sets the desired database to connect to.
        /// </summary>
        public string DatabaseName
        {
            get { return DatabaseName_; }
            set { DatabaseName_ = value; }
        }

        /// <summary>
        /// Retrieves or sets the username of the database to connect to.
        /// </summary>
        public string UserName
        {
            get { return UserName_; }
            set { UserName_ = value; }
        }

        /// <summary>
        /// Retrieves or sets the password of the user to connect to the database.
        /// </summary>
        public string Password
        {
            get { return Password_; }
            set { Password_ = value; }
        }

        /// <summary>
        /// Gets or sets the last exception triggered by any of the methods of the class.
        /// </summary>
        public Exception LastException
        {
            get { return LastException_; }
            set { LastException_ = value; }
        }

        /// <summary>
        /// Rebuilt on every read, so property changes take effect on the next call. Nulls become
        /// empty strings because the builder does not accept null.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = Server_ ?? "";
                builder.InitialCatalog = DatabaseName_ ?? "";
                builder.UserID = UserName_ ?? "";
                builder.Password = Password_ ?? "";
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// Helper method to esablish and verify a connection to the sql server.
        /// </summary>
        /// <param name="connection">The connection to open.</param>
        private void OpenConnection(SqlConnection connection)
        {
            // Closing first lets the call succeed on a connection that is already open.
            connection.Close();
            connection.Open();
        }

        /// <summary>
        /// Adds parameters to a command object.
        /// </summary>
        /// <param name="command">The command to add the parameters to.</param>
        /// <param name="parameters">The parameters to be added.</param>
        private void AddParameters(SqlCommand command, SqlParameter[] parameters)
        {
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    // A SqlParameter can belong to only one command, so the same array cannot be
                    // passed to two live commands.
                    command.Parameters.Add(parameters[i]);
                }
            }
        }

        /// <summary>
        /// Performs a SELCT query and retrieves the results into a DataTable, the query
        /// can contain any number of parameters which will be converted into sql server query
        /// parameters.
        /// </summary>
        /// <param name="sqlQuery">The query to execute.</param>
        /// <param name="parameters">Parameters to set or null if no linked parameters exist in sqlQuery.</param>
        /// <returns>A DataTable with the retrieved data or null if an error occured.</returns>
        public DataTable GetDataTable(string sqlQuery, SqlParameter[] parameters)
        {
            SqlConnection connection = null;
            SqlCommand cmd = null;
            SqlDataAdapter da = null;
            DataTable result = null;

            try
            {
                // The data adapter opens and closes the connection itself, so no explicit open is
                // needed here.
                connection = new SqlConnection(ConnectionString);
                cmd = new SqlCommand(sqlQuery, connection);
                da = new SqlDataAdapter(cmd);
                this.AddParameters(cmd, parameters);
                result = new DataTable();
                da.Fill(result);
            }
            catch (Exception ex)
            {
                this.LastException_ = ex;
                // A null result means the query failed, as opposed to an empty table, which means
                // no rows were found.
                result = null;
            }
            finally
            {
                // If constructing the connection or command throws, the finally block dereferences
                // null and the original exception is replaced.
                connection.Close();
                da.Dispose();
                cmd.Dispose();
                connection.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Executes an INSERT, UPDATE or DELETE query and returns the number of affected rows.
        /// </summary>
        /// <param name="sqlQuery">The query to execute.</param>
        /// <param name="parameters">Parameters to set or null if no linked parameters exist in sqlQuery.</param>
        /// <returns>The number of affected rows, or 0 if an error occured.</returns>
        public int ExecuteNonQuery(string sqlQuery, SqlParameter[] parameters)
        {
            SqlConnection connection = null;
            SqlCommand cmd = null;
            int rowsAffected = 0;

            try
            {
                connection = new SqlConnection(ConnectionString);
                cmd = new SqlCommand(sqlQuery, connection);
                this.AddParameters(cmd, parameters);
                this.OpenConnection(connection);
                rowsAffected = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                this.LastException_ = ex;
                // A zero result cannot be told apart from a statement that matched no rows; check
                // LastException to distinguish them.
                rowsAffected = 0;
            }
            finally
            {
                connection.Close();
                cmd.Dispose();
                connection.Dispose();
            }

            return rowsAffected;
        }

        /// <summary>
        /// Executes a SQL SELECT query and returns the first value of the first column of the given SELECT statement.
        /// </summary>
        /// <param name="sqlQuery">The query to execute.</param>
        /// <param name="parameters">Parameters to set or null if no linked parameters exist in sqlQuery.</param>
        /// <returns>Do object with the result of the operation, of null if an error occured.</returns>
        public object ExecuteScalar(string sqlQuery, SqlParameter[] parameters)
        {
            SqlConnection connection = null;
            SqlCommand cmd = null;
            object result = null;

            try
            {
                connection = new SqlConnection(ConnectionString);
                cmd = new SqlCommand(sqlQuery, connection);
                this.AddParameters(cmd, parameters);
                this.OpenConnection(connection);
                result = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                this.LastException_ = ex;
                // Null can mean either an error or a query that returned no rows; a database NULL
                // comes back as DBNull instead.
                result = null;
            }
            finally
            {
                connection.Close();
                cmd.Dispose();
                connection.Dispose();
            }

            return result;
        }
    }
}
