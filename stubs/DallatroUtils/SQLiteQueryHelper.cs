// Stand-in for the maker's utility library, written from its callers in src/.
using System;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using DallatroUtils.Extensions;

namespace DallatroUtils
{
    /// <summary>
    /// Builds SQL for an entity whose table is named after its type and whose columns are its public
    /// properties, less those marked SkipPropertyForQuery. Values always travel as parameters named
    /// "@Column".
    /// </summary>
    public class SQLiteQueryHelper
    {
        public string CreateSelectQueryStringForEntity<T>(T entity, string keyColumn)
        {
            return "SELECT * FROM " + entity.GetType().Name + " WHERE " + keyColumn + " = @" + keyColumn;
        }

        public string CreateInsertQueryStringForEntity<T>(T entity)
        {
            string[] columns = Columns(entity).Select(p => p.Name).ToArray();
            return "INSERT INTO " + entity.GetType().Name + " (" + String.Join(", ", columns) + ") VALUES (@" + String.Join(", @", columns) + ")";
        }

        public string CreateUpdateQueryStringForEntity<T>(T entity, string keyColumn)
        {
            return "UPDATE " + entity.GetType().Name + " SET " + String.Join(", ", Columns(entity).Select(p => p.Name + " = @" + p.Name))
                + " WHERE " + keyColumn + " = @" + keyColumn;
        }

        public string CreateDeleteQueryStringForEntity<T>(T entity, string keyColumn)
        {
            return "DELETE FROM " + entity.GetType().Name + " WHERE " + keyColumn + " = @" + keyColumn;
        }

        /// <summary>
        /// One parameter per column: null as DBNull, and a Guid as its string form, since keys are
        /// stored and matched as text.
        /// </summary>
        public void FillParameters<T>(T entity, SQLiteCommand cmd)
        {
            foreach (PropertyInfo prop in Columns(entity))
            {
                object value = prop.GetValue(entity, null);
                cmd.Parameters.AddWithValue("@" + prop.Name, value is Guid ? value.ToString() : value ?? DBNull.Value);
            }
        }

        private static PropertyInfo[] Columns<T>(T entity)
        {
            return entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<SkipPropertyForQueryAttribute>() == null).ToArray();
        }
    }
}
