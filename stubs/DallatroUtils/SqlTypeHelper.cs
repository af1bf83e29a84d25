// Stand-in for the maker's utility library, written from its callers in src/.
using System;

namespace DallatroUtils
{
    /// <summary>
    /// Maps SQL Server column types to SQLite column types.
    /// </summary>
    public class SqlTypeHelper
    {
        /// <summary>
        /// Takes a type name in any case, with or without a size such as nvarchar(50).
        /// </summary>
        public string TransformSqlServerTypeToSqliteType(string sqlServerType)
        {
            string name = sqlServerType.Split('(')[0].Trim().ToLowerInvariant();
            switch (name)
            {
                case "bigint": case "int": case "smallint": case "tinyint": case "bit":
                    return "INTEGER";
                case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real":
                    return "REAL";
                case "binary": case "varbinary": case "image": case "timestamp": case "rowversion":
                    return "BLOB";
                default:
                    return "TEXT";
            }
        }
    }
}
