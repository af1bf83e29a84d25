/*
 * Runs a local SQLite database for one user and device: it saves and deletes entities, runs raw
 * queries, maps selects into DataTables or typed lists, and runs batched writes in one
 * transaction. Initialize must be called first, because it stores the connection string and the
 * identity the other methods use. Each public method opens and closes its own connection, so no
 * transaction spans two calls. Writes can append Sync rows through SaveSync or through a command
 * from LocalQueryGenerator.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.Reflection;

using RalreRix.Entities;
using RalreRix.Enums;
using DallatroUtils;

namespace RalreRix.LocalDatabase
{
    public class LocalDBHelper
    {
        /// <summary>
        /// Set only by Initialize; every method builds a new SQLiteConnection from it.
        /// </summary>
        private string ConnectionString;

        /// <summary>
        /// UserId and DeviceType are passed to BaseEntityHelper on save and delete, and UserId and
        /// DeviceId become ActionUserId and ActionUserDeviceId in Sync rows.
        /// </summary>
        private Guid UserId;
        private string DeviceType;
        private Guid DeviceId;

        /// <summary>
        /// Created once per instance and shared by all calls: they supply entity SQL and
        /// parameters, Sync commands, per-operation stamping and column-to-property conversion.
        /// </summary>
        private LocalQueryGenerator LocalQueryGenerator = new LocalQueryGenerator();
        private SQLiteQueryHelper SQLiteQueryHelper = new SQLiteQueryHelper();
        private BaseEntityHelper BaseEntityHelper = new BaseEntityHelper();
        private TypeHelper TypeHelper = new TypeHelper();

        public void Initialize(string connectionString, Guid userId, string deviceType, Guid deviceId)
        {
            this.ConnectionString = connectionString;

            this.UserId = userId;
            this.DeviceType = deviceType;
            this.DeviceId = deviceId;

            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // synchronous OFF stops SQLite waiting for writes to reach disk, and
                    // journal_mode OFF drops the rollback journal, so a crash during a write can
                    // leave the file damaged.
                    cmd.CommandText = "PRAGMA synchronous = OFF; PRAGMA journal_mode = OFF;";

                    conn.Open();
                    cmd.ExecuteScalar();
                    cmd.Parameters.Clear();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Looks for any row in tableName whose keyColumn equals the key's text. The names and the
        /// value are written into the SQL text: Exists("Customer", "CustomerId", g) runs Select
        /// CustomerId FROM Customer Where CustomerId = 'g', with g in Guid.ToString()'s lowercase
        /// hyphenated form. Keys stored in any other form never match.
        /// </summary>
        public bool Exists(string tableName, string keyColumn, Guid keyColumnValue)
        {
            DataTable dtResult = null;
            SQLiteQuery sqliteQuery = new SQLiteQuery() { Command = String.Format("Select {0} FROM {1} Where {2} = '{3}'", keyColumn, tableName, keyColumn, keyColumnValue.ToString()) };
            dtResult = Select(sqliteQuery);

            // Select either returns a table or throws, so an unknown table or column raises an
            // exception rather than returning false.
            return (dtResult != null && dtResult.Rows.Count > 0);
        }

        /// <summary>
        /// Upserts one entity by key and can add a Sync row. If the key lookup returns any row, the
        /// update branch runs; otherwise the insert branch runs. The result is always true, and
        /// failures surface as exceptions.
        /// </summary>
        public bool SaveEntity<T>(T entity, string keyColumn, Guid keyColumnValue, bool generateSync)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        // The key is bound under the name keyColumn as the Guid's string, so the
                        // generated select must use a parameter of that name.
                        cmd.CommandText = SQLiteQueryHelper.CreateSelectQueryStringForEntity<T>(entity, keyColumn);
                        // The runtime class name becomes Sync.ActionTable, so a Customer passed
                        // with T = object is still logged as Customer.
                        String typeName = entity.GetType().Name;

                        cmd.Parameters.AddWithValue(keyColumn, keyColumnValue.ToString());

                        DataTable dtResult = new DataTable();

                        conn.Open();
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) { da.Fill(dtResult); }
                        // Cleared so that the lookup's key parameter is not carried into the
                        // update or insert command that reuses cmd.
                        cmd.Parameters.Clear();

                        Entities.Sync sync = new Entities.Sync();

                        // Any returned row counts, so a key that appears twice still takes the
                        // update path.
                        if (dtResult != null && dtResult.Rows.Count > 0)
                        {
                            //update
                            BaseEntityHelper.SetBaseEntityValues<T>(entity, BaseEntityHelper.OperationTypeEnum.Update, this.UserId, this.DeviceType);
                            cmd.CommandText = SQLiteQueryHelper.CreateUpdateQueryStringForEntity<T>(entity, keyColumn);
                            // FillParameters runs after the stamping call above, so whatever that
                            // call set on entity is bound into the update.
                            SQLiteQueryHelper.FillParameters<T>(entity, cmd);

                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            // Action is Save on both branches, so a Sync row cannot tell an insert
                            // from an update.
                            sync.Action = (int)SyncActionEnum.Save;
                        }
                        else
                        {
                            //insert
                            BaseEntityHelper.SetBaseEntityValues<T>(entity, BaseEntityHelper.OperationTypeEnum.Insert, this.UserId, this.DeviceType);
                            // keyColumnValue is not bound on insert, so the entity's own key must
                            // equal keyColumnValue for the stored row and the Sync row to agree.
                            cmd.CommandText = SQLiteQueryHelper.CreateInsertQueryStringForEntity<T>(entity);
                            SQLiteQueryHelper.FillParameters<T>(entity, cmd);

                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            sync.Action = (int)SyncActionEnum.Save;
                        }

                        // SaveSync uses a second connection while this one is open, and the two
                        // writes share no transaction. If the Sync insert throws, the entity
                        // change is already stored.
                        if (generateSync == true)
                        {
                            sync.ActionTable = typeName;
                            sync.ActionColumn = keyColumn;
                            sync.ActionValue = keyColumnValue;
                            sync.ActionTime = DateTime.Now.Ticks;
                            sync.ActionUserId = this.UserId;
                            sync.ActionUserDeviceId = this.DeviceId;

                            SaveSync(sync);
                        }
                    }
                    catch (Exception sqLiteException)
                    {
                        // Rethrown to the caller; the finally still closes and disposes the
                        // connection and the command.
                        throw sqLiteException;
                    }
                    finally { conn.Close(); cmd.Dispose(); conn.Dispose(); }
                }
            }

            return true;
        }

        /// <summary>
        /// Appends one Sync row on its own connection, using the insert text and parameters
        /// SQLiteQueryHelper builds for Sync. It makes no existence check first, and it returns
        /// true or throws.
        /// </summary>
        public bool SaveSync(Entities.Sync sync)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        cmd.CommandText = SQLiteQueryHelper.CreateInsertQueryStringForEntity<Entities.Sync>(sync);

                        conn.Open();

                        SQLiteQueryHelper.FillParameters<Entities.Sync>(sync, cmd);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();

                        conn.Close();
                    }
                    catch (Exception sqLiteException)
                    {
                        throw sqLiteException;
                    }
                    finally { conn.Close(); cmd.Dispose(); conn.Dispose(); }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes every Sync row whose table, column and key value match, whatever its action,
        /// time, user or device. It returns true even when no row matched.
        /// </summary>
        public bool DeleteSync(Entities.Sync sync)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        cmd.CommandText = "DELETE FROM Sync WHERE ActionTable = @ActionTable AND ActionColumn = @ActionColumn AND ActionValue = @ActionValue";
                        cmd.Parameters.AddWithValue("@ActionTable", sync.ActionTable);
                        cmd.Parameters.AddWithValue("@ActionColumn", sync.ActionColumn);
                        // Bound as Guid.ToString() text, so only rows whose ActionValue is stored
                        // in that lowercase hyphenated form are removed.
                        cmd.Parameters.AddWithValue("@ActionValue", sync.ActionValue.ToString());

                        conn.Open();

                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();

                        conn.Close();
                    }
                    catch (Exception sqLiteException)
                    {
                        throw sqLiteException;
                    }
                    finally { conn.Close(); cmd.Dispose(); conn.Dispose(); }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the affected-row count of query.Command alone; the count from the optional Sync
        /// command is not added.
        /// </summary>
        public int ExecuteNonQuery(SQLiteQuery query)
        {
            int result = 0;
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query.Command, conn))
                {
                    try
                    {
                        conn.Open();
                        AddParameters(cmd, query.Parameters);
                        result = cmd.ExecuteNonQuery();

                        // The Sync command runs on the same connection but outside any
                        // transaction, so if it fails the main change stays and the exception
                        // reaches the caller.
                        if (query.GenerateSync == true)
                        {
                            SQLiteQuery syncQuery = LocalQueryGenerator.GenerateSyncQuery(query.ActionTable, query.ActionColumn, query.ActionValue, query.ActionType);
                            using (SQLiteCommand syncCmd = new SQLiteCommand(syncQuery.Command, conn))
                            {
                                AddParameters(syncCmd, syncQuery.Parameters);
                                syncCmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception sqLiteException)
                    {
                        throw sqLiteException;
                    }
                    finally { conn.Close(); cmd.Dispose(); conn.Dispose(); }
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same steps as ExecuteNonQuery but returns the first column of the first row,
        /// or null when there are no rows.
        /// </summary>
        public object ExecuteScalar(SQLiteQuery query)
        {
            object result = null;
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query.Command, conn))
                {
                    try
                    {
                        conn.Open();
                        AddParameters(cmd, query.Parameters);
                        result = cmd.ExecuteScalar();

                        if (query.GenerateSync == true)
                        {
                            SQLiteQuery syncQuery = LocalQueryGenerator.GenerateSyncQuery(query.ActionTable, query.ActionColumn, query.ActionValue, query.ActionType);
                            using (SQLiteCommand syncCmd = new SQLiteCommand(syncQuery.Command, conn))
                            {
                                AddParameters(syncCmd, syncQuery.Parameters);
                                syncCmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception sqLiteException)
                    {
                        throw sqLiteException;
                    }
                    finally { conn.Close(); cmd.Dispose(); conn.Dispose(); }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills a new DataTable with every returned row; an empty result gives a table with no
        /// rows, never null.
        /// </summary>
        public DataTable Select(SQLiteQuery query)
        {
            DataTable result = new DataTable();

            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query.Command, conn))
                {
                    try
                    {
                        conn.Open();
                        AddParameters(cmd, query.Parameters);

                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) { da.Fill(result); }
                    }
                    catch (Exception sqLiteException)
                    {
                        throw sqLiteException;
                    }
                    finally { conn.Close(); cmd.Dispose(); conn.Dispose(); }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates one T per row with its public parameterless constructor. For each column, it
        /// sets the public property of the same name, matched case-sensitively, to the value
        /// TypeHelper.ChangeType converts. For example, Select CustomerId, Name with T = Customer
        /// yields Customers with only those two properties set. A column that names no property
        /// leaves prop null, and the row throws.
        /// </summary>
        public List<T> SelectEntityList<T>(SQLiteQuery query)
        {
            T entity = default(T);
            List<T> entityList = new List<T>();

            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query.Command, conn))
                {
                    cmd.CommandText = query.Command;
                    AddParameters(cmd, query.Parameters);

                    conn.Open();

                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            entity = Activator.CreateInstance<T>();

                            for (int fld = 0; fld < r.FieldCount; fld++)
                            {
                                PropertyInfo prop = entity.GetType().GetProperty(r.GetName(fld));

                                try
                                {
                                    object val = TypeHelper.ChangeType(r[fld], prop.PropertyType);
                                    prop.SetValue(entity, val, null);
                                }
                                catch (Exception)
                                {
                                    throw;
                                }
                            }

                            entityList.Add(entity);
                        }
                    }

                    cmd.Parameters.Clear();
                    conn.Close();
                }
            }

            return entityList;
        }

        /// <summary>
        /// Stamps the entity for deletion, deletes it by key, and, when generateSync is true,
        /// stores a Sync row with Action Delete. It returns true or throws.
        /// </summary>
        public bool DeleteEntity<T>(T entity, string keyColumn, Guid keyColumnValue, bool generateSync)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        BaseEntityHelper.SetBaseEntityValues<T>(entity, BaseEntityHelper.OperationTypeEnum.Delete, this.UserId, this.DeviceType);
                        cmd.CommandText = SQLiteQueryHelper.CreateDeleteQueryStringForEntity<T>(entity, keyColumn);
                        String typeName = entity.GetType().Name;

                        // Bound under the name keyColumn as the Guid's string, the same way as in
                        // SaveEntity's lookup.
                        cmd.Parameters.AddWithValue(keyColumn, keyColumnValue.ToString());

                        conn.Open();

                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();

                        // The affected-row count is not checked, so a Sync row is written even
                        // when no row matched the key.
                        if (generateSync == true)
                        {
                            Entities.Sync sync = new Entities.Sync();
                            sync.ActionTable = typeName;
                            sync.ActionColumn = keyColumn;
                            sync.ActionValue = keyColumnValue;
                            sync.ActionTime = DateTime.Now.Ticks;
                            sync.ActionUserId = this.UserId;
                            sync.ActionUserDeviceId = this.DeviceId;
                            sync.Action = (int)SyncActionEnum.Delete;
                            SaveSync(sync);
                        }
                    }
                    catch (Exception sqLiteException)
                    {
                        throw sqLiteException;
                    }
                    finally { conn.Close(); cmd.Dispose(); conn.Dispose(); }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the queries in list order on one connection inside one transaction, and commits
        /// only after the last one succeeds. A null or empty list does nothing.
        /// </summary>
        public void ExecuteTransaction(List<SQLiteQuery> queries)
        {
            if (queries != null && queries.Count > 0)
            {
                SQLiteTransaction transaction = null;
                SQLiteCommand cmd = null;
                SQLiteCommand syncCmd = null;
                SQLiteQuery syncQuery = null;

                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                {
                    try
                    {
                        conn.Open();

                        // If any command throws, Commit is skipped and the finally disposes the
                        // uncommitted transaction, which rolls back every change in the batch.
                        transaction = conn.BeginTransaction();

                        // cmd and syncCmd are replaced on each pass, so the one before is disposed
                        // first; the finally disposes the last of each.
                        foreach (SQLiteQuery query in queries)
                        {
                            if (cmd != null) { cmd.Dispose(); }
                            cmd = new SQLiteCommand(query.Command, conn);
                            AddParameters(cmd, query.Parameters);

                            cmd.ExecuteNonQuery();

                            // Sync commands run inside the same open transaction, so they commit
                            // or roll back together with the data changes.
                            if (query.GenerateSync == true)
                            {
                                syncQuery = LocalQueryGenerator.GenerateSyncQuery(query.ActionTable, query.ActionColumn, query.ActionValue, query.ActionType);
                                if (syncCmd != null) { syncCmd.Dispose(); }
                                syncCmd = new SQLiteCommand(syncQuery.Command, conn);
                                AddParameters(syncCmd, syncQuery.Parameters);

                                syncCmd.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                    }
                    catch (Exception sqLiteException)
                    {
                        throw sqLiteException;
                    }
                    finally { if (transaction != null) { transaction.Dispose(); } conn.Close(); if (cmd != null) { cmd.Dispose(); } if (syncCmd != null) { syncCmd.Dispose(); } conn.Dispose(); }
                }
            }
        }

        /// <summary>
        /// Adds each non-null parameter to command. A parameter with DbType Guid is replaced by a
        /// new one that keeps only its name and has Value.ToString() as its value, the same text
        /// form Exists and DeleteSync use. Other parameters are added as the same objects. A null
        /// array adds nothing, and a Guid parameter with a null Value throws.
        /// </summary>
        private void AddParameters(SQLiteCommand command, params SQLiteParameter[] parameters)
        {
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i] != null)
                    {
                        if (parameters[i].DbType == DbType.Guid)
                        {
                            command.Parameters.AddWithValue(parameters[i].ParameterName, parameters[i].Value.ToString());
                        }
                        else
                        {
                            command.Parameters.Add(parameters[i]);
                        }
                    }
                }
            }
        }
    }
}
