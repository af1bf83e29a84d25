using System.Data.SQLite;

namespace RalreRix.LocalDatabase
{
    /// <summary>
    /// Represents a custom SQLite query with parameters.
    /// </summary>
    public class SQLiteQuery
    {
        /// <summary>
        /// The command to be executed.
        /// </summary>
        public string Command = "";

        /// <summary>
        /// The parameters that will be plunged in.
        /// </summary>
        public SQLiteParameter[] Parameters = new SQLiteParameter[100];

        /// <summary>
        /// An indicator whether we should add this query as a sync query.
        /// </summary>
        public bool GenerateSync = false;

        /// <summary>
        /// The column that was affected.
        /// </summary>
        public string ActionColumn = "";

        /// <summary>
        /// The table that was affected.
        /// </summary>
        public string ActionTable = "";

        /// <summary>
        /// The value on the column that was affected.
        /// </summary>
        public string ActionValue = "";

        /// <summary>
        /// The type of query that will be executed.
        /// </summary>
        public LocalQueryAction ActionType = LocalQueryAction.None;
    }

    /// <summary>
    /// Describes the type of action performed on a table to allow us to keep track of updates.
    /// </summary>
    public enum LocalQueryAction
    {
        None = -1,
        Update = 0,
        Insert = 1,
        Delete = 2
    }

    /// <summary>
    /// Indicates the method of query that we're about to perform on the SQLite database.
    /// </summary>
    public enum LocalQueryMethod
    {
        Select = 0,
        Insert = 1,
        Update = 2,
        Delete = 3,
        Count = 4,
        Max = 5,
        Min = 6
    }
}
