using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;
using DallatroUtils;

namespace RalreRix.LocalDatabase
{
    /// <summary>
    /// Builds parameterised SQLite statements and the bookkeeping a caller needs to record the
    /// change for syncing. Table names, where clauses, columns, order and limit are pasted into the
    /// SQL text as given, so they must never carry user input; only parameter values are bound.
    /// </summary>
    public class LocalQueryGenerator
    {
        /// <summary>
        /// Builds the local query used for an INSERT DML.
        /// </summary>
        /// <param name="table">Table name to insert into.</param>
        /// <param name="parameters">
        /// A parameter collection containing the parameters you will supply to the query when performing the
        /// actual SQL DML.
        /// </param>
        /// <param name="generateSync">A value indicating whether to generate a SQL to add to the sync mechanism.</param>
        /// <param name="actionColumn">The ID field of the inserted row.</param>
        /// <param name="actionValue">The insertec ID.</param>
        /// <returns>A localQuery object with the generated insert statement and actual parameters.</returns>
        /// <remarks>
        /// The actual insert query is obtained throgh the Command property. The actual parameters that must be supplied to 
        /// the Command are obtained from the Parameters property.
        /// 
        /// The Sql for the generate insert is generated in the proper order. If you supply the following parameter collection
        /// 
        /// SQLiteParameter [] parms = new SQLiteParameter[]
        /// {
        ///     new SQLiteParameter("@UserId", userId),
        ///     new SQLiteParameter("@FirstName", first),
        ///     new SQLiteParameter("@LastName", last),
        ///     new SQLiteParameter("@Username", username),
        ///     new SQLiteParameter("@Password", password),
        ///     new SQLiteParameter("@UserType", userType),
        ///     new SQLiteParameter("@Disabled", disabled ? 1 : 0),
        /// }
        /// 
        /// The generated query would be the following
        /// 
        /// INSERT INTO 
        /// User(UserId, FirstName, LastName, Username, Password, UserType, Disabled) 
        /// VALUES (@UserId, @FirstName, @LastName, @Username, @Password, @UserType, @Disabled)
        /// </remarks>
        public SQLiteQuery GenerateInsert(string table, SQLiteParameter[] parameters, bool generateSync, 
            string actionColumn = "", string actionValue = "")
        {
            // The sync fields are left at their defaults unless generateSync is true, so a caller
            // can test GenerateSync alone to decide whether a LocalSync row is owed.
            SQLiteQuery result = new SQLiteQuery();

            // Column names are the parameter names without "@", so each parameter must be named
            // exactly after its column. With @UserId and @FirstName this gives "INSERT INTO
            // User(UserId, FirstName) VALUES (@UserId, @FirstName)". A null or empty array gives
            // empty lists, which SQLite rejects.
            result.Command = "INSERT INTO " + table + "(" + this.BuildColumnsString(parameters) + ") VALUES (" +
                this.BuildValuesString(parameters) + ") ";
            // The same array is returned, not a copy, so changes made by the caller afterwards
            // show up in the query.
            result.Parameters = parameters;

            if (generateSync)
            {
                result.ActionTable = table;
                result.ActionColumn = actionColumn;
                result.ActionValue = actionValue;
                result.ActionType = LocalQueryAction.Insert;
                // Always true in this branch.
                result.GenerateSync = generateSync;
            }
    
            return result;
        }

        /// <summary>
        /// Builds the local query used for an UPDATE DML
        /// </summary>
        /// <param name="table">Table name to insert into.</param>
        /// <param name="parameters">
        /// A parameter collection containing the parameters you will supply to the query when performing the
        /// actual SQL DML.
        /// </param>
        /// <param name="generateSync">A value indicating whether to generate a SQL to add to the sync mechanism.</param>
        /// <param name="where">The statement that will be concatenated to the WHERE statement.</param>
        /// <param name="actionColumn">The ID field of the inserted row.</param>
        /// <param name="actionValue">The insertec ID.</param>
        /// <returns>A localQuery object with the generated insert statement and actual parameters.</returns>
        /// <remarks>
        /// The actual insert query is obtained throgh the Command property. The actual parameters that must be supplied to 
        /// the Command are obtained from the Parameters property.
        /// 
        /// The Sql for the generate insert is generated in the proper order. If you supply the following parameter collection
        /// 
        /// SQLiteParameter [] parms = new SQLiteParameter[]
        /// {
        ///     new SQLiteParameter("@UserId", userId),
        ///     new SQLiteParameter("@FirstName", first),
        ///     new SQLiteParameter("@LastName", last),
        ///     new SQLiteParameter("@Username", username),
        ///     new SQLiteParameter("@Password", password),
        ///     new SQLiteParameter("@UserType", userType),
        ///     new SQLiteParameter("@Disabled", disabled ? 1 : 0),
        /// }
        /// 
        /// The generated query would be the following (given the where statement "UserId=@UserId")
        /// 
        /// UPDATE User 
        /// SET UserId=@UserId, FirstName=@FirstName, LastName=@LastName, Username=@Username, Password=@Password, UserType=@UserType, Disabled=@Disabled 
        /// WHERE UserId=@UserId
        /// </remarks>
        public SQLiteQuery GenerateUpdate(string table, SQLiteParameter[] parameters, bool generateSync, 
            string where = "", string actionColumn = "", string actionValue = "")
        {
            // Every parameter becomes a SET item, including any used only by the where clause.
            // With "UserId=@UserId" as the where, UserId is also set to its own value, which is
            // harmless but means a where-only parameter must still name a real column.
            SQLiteQuery result = new SQLiteQuery();
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE ");
            sb.Append(" " + table + " ");
            sb.Append("SET ");
            sb.Append(BuildUpdateValuesString(parameters) + " ");
            // An empty where updates every row in the table; only the empty string is tested, so a
            // null where would be appended as an empty condition.
            if (where != "")
            {
                sb.Append(" WHERE ");
                sb.Append(" " + where + " ");
            }

            result.Command = sb.ToString();
            // Parameters for the where clause must be inside this same array, since it is the only
            // one bound to the command.
            result.Parameters = parameters;

            if (generateSync)
            {
                result.ActionTable = table;
                result.ActionColumn = actionColumn;
                result.ActionValue = actionValue;
                result.ActionType = LocalQueryAction.Update;
                result.GenerateSync = generateSync;
            }

            return result;
        }

        /// <summary>
        /// Builds the local query used for a DELETE DML.
        /// </summary>
        /// <param name="table">Table name to insert into.</param>
        /// <param name="generateSync">A value indicating whether to generate a SQL to add to the sync mechanism.</param>
        /// <param name="where">The statement that will be concatenated to the WHERE statement.</param>
        /// <param name="whereParameters">A collection of SQLiteParameters declarining the parameters supplied by the WHERE statement.</param>
        /// <param name="actionColumn">The ID field of the inserted row.</param>
        /// <param name="actionValue">The insertec ID.</param>
        /// <returns>A localQuery object with the generated insert statement and actual parameters.</returns>
        /// <remarks>
        /// The actual insert query is obtained throgh the Command property. The actual parameters that must be supplied to 
        /// the Command are obtained from the Parameters property.
        /// 
        /// Generates a DELETE DML with the given WHERE clause. The where statement is added as is after the WHERE clause,
        /// for this reason, you must provide SQLiteParameters in whereParameters with the exact same ParameterName 
        /// specified in WHERE. The generated sql query will look something like this:
        /// 
        /// DELETE FROM USER WHERE UserId = @UserId 
        /// </remarks>
        public SQLiteQuery GenerateDelete(string table, bool generateSync, string where = "", SQLiteParameter[] whereParameters = null,
            string actionColumn = "", string actionValue = "")
        {
            // Unlike insert and update, the parameters here serve only the where clause and may be
            // null when there is none.
            SQLiteQuery result = new SQLiteQuery();
            StringBuilder sb = new StringBuilder();

            sb.Append("DELETE FROM ");
            sb.Append(" " + table + " ");

            // An empty where deletes every row in the table.
            if (where != "")
            {
                sb.Append(" WHERE ");
                sb.Append(" " + where + " ");
            }

            result.Command = sb.ToString();
            result.Parameters = whereParameters;

            if (generateSync)
            {
                result.ActionTable = table;
                result.ActionColumn = actionColumn;
                result.ActionValue = actionValue;
                result.ActionType = LocalQueryAction.Delete;
                result.GenerateSync = generateSync;
            }

            return result;
        }

        /// <summary>
        /// Builds the local query used for a custom SELECT statement.
        /// </summary>
        /// <param name="complexQuery">The complex query to build.</param>
        /// <param name="whereParameters">A collection of SQLiteParameters declarining the parameters supplied by the WHERE statement.</param>
        /// <returns>A localQuery object with the generated insert statement and actual parameters.</returns>
        public SQLiteQuery GenerateComplexSelect(string complexQuery, SQLiteParameter[] whereParameters = null)
        {
            // The query text is used unchanged; only the parameters are bound.
            SQLiteQuery result = new SQLiteQuery();
            result.Command = complexQuery;
            result.Parameters = whereParameters;
            return result;
        }

        /// <summary>
        /// Builds the local query used for a standard SELECT statement.
        /// </summary>
        /// <param name="table">Table name to insert into.</param>
        /// <param name="columns">The list of columns to return by the SELECT statement.</param>
        /// <param name="limit">The limit to the amount of rows to return by the SELECT statement.</param>
        /// <param name="where">The statement that will be concatenated to the WHERE statement.</param>
        /// <param name="whereParameters">A collection of SQLiteParameters declarining the parameters supplied by the WHERE statement.</param>
        /// <returns>A localQuery object with the generated insert statement and actual parameters.</returns>
        public SQLiteQuery GenerateSelect(string table, string columns, string limit = "", string where = "", string orderBy="", bool orderByDesc=false, SQLiteParameter[] whereParameters = null)
        {
            // Clauses are appended in the order SQLite requires: WHERE, then ORDER BY, then LIMIT.
            // Reordering them produces invalid SQL. The limit is raw text, so "10 OFFSET 20" is
            // passed through as is.
            SQLiteQuery result = new SQLiteQuery();
            StringBuilder sb = new StringBuilder();
    
            sb.Append("SELECT");
            sb.Append(" " + columns + " ");
            sb.Append(" FROM ");
            sb.Append(" " + table + " ");
            if (where != "")
            {
                sb.Append(" WHERE ");
                sb.Append(" " + where + " ");
            }
            if (orderBy != "")
            {
                // orderByDesc is ignored when orderBy is empty.
                if (orderByDesc)
                {
                    sb.Append(" ORDER BY " + orderBy + " DESC");
                }
                else
                {
                    sb.Append(" ORDER BY " + orderBy + " ASC");
                }
            }

            if (limit != "")
            {
                sb.Append(" LIMIT " + limit + " ");
            }

            result.Command = sb.ToString();
            result.Parameters = whereParameters;

            return result;
        }

        /// <summary>
        /// Builds a string with all parameter's names concatenated by commas.
        /// </summary>
        /// <param name="parameters">The parameter collection.</param>
        /// <returns>A concatenated string with the names of the parameters given.</returns>
        private string BuildColumnsString(SQLiteParameter[] parameters)
        {
            StringBuilder result = new StringBuilder();
            if (parameters != null && parameters.Length > 0)
            {
                for (int i=0; i<parameters.Length; i++)
                {
                    if (i > 0)
                    {
                        result.Append(", ");
                    }
                    // Every "@" is removed, not only the leading one, so a name must not contain
                    // "@" elsewhere.
                    result.Append(parameters[i].ParameterName.Replace("@", ""));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Builds a string with all parameter's names concatenated by commas. The intended use 
        /// of this method is to generate an SET clause for an UPDATE DML, for this reason all parameters
        /// are inserted with the format [paramName]=[@paramName].
        /// </summary>
        /// <param name="parameters">The parameter collection.</param>
        /// <returns>A concatenated string with the names of the parameters given.</returns>
        private static string BuildUpdateValuesString(SQLiteParameter[] parameters)
        {
            StringBuilder result = new StringBuilder();
            if (parameters != null && parameters.Length > 0)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i > 0)
                    {
                        result.Append(", ");
                    }
                    // Produces "Name=@Name" pairs, e.g. "FirstName=@FirstName,
                    // Disabled=@Disabled".
                    result.Append(parameters[i].ParameterName.Replace("@", "") + "=" + parameters[i].ParameterName);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Builds a string with all parameter's names concatenated by commas. The intended use 
        /// of this method is to generate an VALUES clause for an INSERT DML.
        /// </summary>
        /// <param name="parameters">The parameter collection.</param>
        /// <returns>A concatenated string with the names of the parameters given.</returns>
        private string BuildValuesString(SQLiteParameter[] parameters)
        {
            StringBuilder result = new StringBuilder();
            if (parameters != null && parameters.Length > 0)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i > 0)
                    {
                        result.Append(", ");
                    }
                    result.Append(parameters[i].ParameterName);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Generates an insert sql statement that is to be added to the current transaction.
        /// </summary>
        /// <param name="actionTable">The table where the data has been updated.</param>
        /// <param name="actionColumn">The table's ID column.</param>
        /// <param name="actionValue">The ID of the changed column.</param>
        /// <param name="action">The Action that was performed on the server's data.</param>
        /// <returns>The sync transaction generated.</returns>
        public SQLiteQuery GenerateSyncQuery(string actionTable, string actionColumn, string actionValue, LocalQueryAction action)
        {
            // Always builds a plain insert with generateSync false, so writing a LocalSync row
            // never schedules another sync row.
            // The column order here is the LocalSync column order the insert will name; ActionTime
            // is local time in ticks, so rows order by when they were queued on this machine.
            return this.GenerateInsert("LocalSync", new SQLiteParameter[5]{
                new SQLiteParameter("@ActionTable", actionTable),
                new SQLiteParameter("@ActionColumn", actionColumn),
                new SQLiteParameter("@ActionValue", actionValue),
                new SQLiteParameter("@Action", (int)action),
                new SQLiteParameter("@ActionTime", DateTime.Now.Ticks)
            }, false);
        }

        /// <summary>
        /// Helper method used to Generate create table queries to recreate a server structure from a table received from the server.
        /// </summary>
        /// <param name="dtStructure">The table received from the server.</param>
        /// <returns>Returns a collection of SQLiteQuery datatypes with all the queries needed to recreate the given server structure.</returns>
        public List<SQLiteQuery> GenerateCreateQueriesFromStructure(DataTable dtStructure)
        {
            // Expects one row per column with TableName, ColumnName and DataType fields, and
            // produces one CREATE TABLE per distinct table name.
            List<SQLiteQuery> createQueries = new List<SQLiteQuery>();

            DataTable columns = null;
            string tableName = String.Empty;
            string createTableSql = String.Empty;

            foreach (DataRow rowTableName in dtStructure.DefaultView.ToTable(true, new string[] { "TableName" }).Rows)
            {
                tableName = rowTableName["TableName"].ToString();
                // Single quotes are doubled so a table name containing "'" still matches in the
                // DataTable filter expression.
                columns = dtStructure.Select("TableName = '" + tableName.Replace("'", "''") + "'").CopyToDataTable();
                createTableSql = String.Empty;
                createTableSql += "Create Table " + QuoteIdentifier(tableName) + " (";

                SqlTypeHelper sqlTypeHelper = new SqlTypeHelper();
                foreach(DataRow c in columns.Rows)
                {
                    // Each column is followed by ", ", so the trailing two characters are always
                    // surplus.
                    createTableSql += QuoteIdentifier(c["ColumnName"].ToString()) + " " + sqlTypeHelper.TransformSqlServerTypeToSqliteType(c["DataType"].ToString()) + ", ";
                }

                // Drops the last ", ". A table name always has at least one row, so there is
                // always one to drop.
                createTableSql = createTableSql.Substring(0, createTableSql.Length - 2);
                createTableSql += ")";
                createQueries.Add(new SQLiteQuery()
                {
                    Command = createTableSql
                });
            }

            return createQueries;
        }

        /// <summary>
        /// Quotes an identifier for use in a SQLite statement.
        /// </summary>
        /// <param name="name">The identifier to quote.</param>
        /// <returns>The quoted identifier.</returns>
        private static string QuoteIdentifier(string name)
        {
            // Doubles embedded double quotes, so a name like a"b becomes "a""b".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
