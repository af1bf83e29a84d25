/*
 * Each test gets its own temporary SQLite file, prepared the same way as the example: the schema
 * script first, then a Customer table built from Customer's properties. xUnit makes a new instance
 * for each test, so the constructor runs per test and Dispose removes the file afterwards. The
 * tests cover how SQL Server type names become SQLite column types, how saves and deletes are
 * logged in Sync, how generated statements are logged in LocalSync, and rollback of a failing
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using RalreRix.Entities;
using RalreRix.LocalDatabase;
using Xunit;

namespace RalreRix.Tests
{
    public class LocalDatabaseTests : IDisposable
    {
        /// <summary>
        /// A new Guid file name per instance keeps each test's data apart.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        /// <summary>
        /// These ids go to Initialize, and SaveEntityInsertsThenUpdatesAndLogsSync expects both on
        /// every Sync row.
        /// </summary>
        private readonly Guid userId = Guid.NewGuid();
        private readonly Guid deviceId = Guid.NewGuid();
        private readonly LocalDBHelper db = new LocalDBHelper();
        private readonly LocalQueryGenerator generator = new LocalQueryGenerator();

        public LocalDatabaseTests()
        {
            db.Initialize("Data Source=" + file, userId, "Tablet", deviceId);
            db.ExecuteNonQuery(new SQLiteQuery { Command = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LocalDatabase", "LocalSchema.sql")) });
            db.ExecuteTransaction(generator.GenerateCreateQueriesFromStructure(Structure(
                typeof(Customer).GetProperties().Select(p => ("Customer", p.Name, p.PropertyType == typeof(Guid) ? "uniqueidentifier" : p.PropertyType == typeof(bool) ? "bit" : "nvarchar(100)")))));
        }

        public void Dispose()
        {
            // Pooled connections can keep the file open, and File.Delete may then fail; clearing
            // the pools first releases them.
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }

        /// <summary>
        /// Builds the TableName, ColumnName, DataType table that GenerateCreateQueriesFromStructure
        /// reads, one row per column; rows for several tables may be mixed in one structure.
        /// </summary>
        private static DataTable Structure(IEnumerable<(string Table, string Column, string Type)> columns)
        {
            DataTable structure = new DataTable();
            structure.Columns.Add("TableName");
            structure.Columns.Add("ColumnName");
            structure.Columns.Add("DataType");
            foreach (var c in columns)
            {
                structure.Rows.Add(c.Table, c.Column, c.Type);
            }
            return structure;
        }

        /// <summary>
        /// Reads every column of the table into T, ordered by orderBy when one is given.
        /// </summary>
        private List<T> Rows<T>(string table, string orderBy = "")
        {
            return db.SelectEntityList<T>(generator.GenerateSelect(table, "*", orderBy: orderBy));
        }

        [Fact]
        public void StructureBecomesSQLiteTables()
        {
            // Type names are given in mixed case and with sizes. The expected mapping is
            // UNIQUEIDENTIFIER to TEXT, int to INTEGER, decimal(10,2) to REAL, varbinary(max) to
            // BLOB, datetime to TEXT and bit to INTEGER, and one structure yields two tables.
            db.ExecuteTransaction(generator.GenerateCreateQueriesFromStructure(Structure(new[]
            {
                ("Product", "ProductId", "UNIQUEIDENTIFIER"), ("Product", "Stock", "int"), ("Product", "Price", "decimal(10,2)"),
                ("Product", "Photo", "varbinary(max)"), ("Stock", "Added", "datetime"), ("Stock", "Active", "bit")
            })));

            DataTable product = db.Select(new SQLiteQuery { Command = "PRAGMA table_info(Product)" });
            Assert.Equal(new[] { "TEXT", "INTEGER", "REAL", "BLOB" }, product.Rows.Cast<DataRow>().Select(r => (string)r["type"]));
            DataTable stock = db.Select(new SQLiteQuery { Command = "PRAGMA table_info(Stock)" });
            Assert.Equal(new[] { "Added TEXT", "Active INTEGER" }, stock.Rows.Cast<DataRow>().Select(r => r["name"] + " " + r["type"]));
        }

        [Fact]
        public void SaveEntityInsertsThenUpdatesAndLogsSync()
        {
            Customer customer = new Customer { CustomerId = Guid.NewGuid(), Name = "Acme", City = "Delft", ApplicationId = Guid.NewGuid(), IsActive = true };
            // The second save uses the same key, so it must update the row rather than add one;
            // Email is never set and must come back null.
            db.SaveEntity(customer, "CustomerId", customer.CustomerId, true);
            customer.City = "Leiden";
            customer.IsActive = false;
            db.SaveEntity(customer, "CustomerId", customer.CustomerId, true);

            Customer saved = Assert.Single(Rows<Customer>("Customer"));
            Assert.Equal((customer.CustomerId, "Acme", "Leiden", customer.ApplicationId, false, null), (saved.CustomerId, saved.Name, saved.City, saved.ApplicationId, saved.IsActive, saved.Email));
            Assert.True(db.Exists("Customer", "CustomerId", customer.CustomerId));
            Assert.False(db.Exists("Customer", "CustomerId", Guid.NewGuid()));

            List<Sync> log = Rows<Sync>("Sync", "Version");
            // Insert and update each log one Sync row, numbered 1 and 2, and both carry Action 1.
            Assert.Equal(new[] { 1, 2 }, log.Select(s => s.Version));
            Assert.All(log, s => Assert.Equal((1, "Customer", "CustomerId", customer.CustomerId, userId, deviceId), (s.Action, s.ActionTable, s.ActionColumn, s.ActionValue, s.ActionUserId, s.ActionUserDeviceId)));
        }

        [Fact]
        public void DeleteEntityRemovesTheRowAndDeleteSyncDropsItsLog()
        {
            Customer customer = new Customer { CustomerId = Guid.NewGuid(), Name = "Acme" };
            Customer other = new Customer { CustomerId = Guid.NewGuid(), Name = "Other" };
            db.SaveEntity(customer, "CustomerId", customer.CustomerId, true);
            db.SaveEntity(other, "CustomerId", other.CustomerId, true);

            // A delete is logged with Action -1, so the last Sync row by Version is the delete.
            db.DeleteEntity(customer, "CustomerId", customer.CustomerId, true);
            Assert.Equal(other.CustomerId, Assert.Single(Rows<Customer>("Customer")).CustomerId);
            Sync deleted = Rows<Sync>("Sync", "Version").Last();
            Assert.Equal((-1, customer.CustomerId), (deleted.Action, deleted.ActionValue));

            // Three Sync rows exist here: customer saved, other saved, customer deleted. After
            // DeleteSync only other's row remains, so the customer's earlier save row is expected
            // to go as well as the delete row that was passed in.
            db.DeleteSync(deleted);
            Assert.Equal(other.CustomerId, Assert.Single(Rows<Sync>("Sync")).ActionValue);
        }

        [Fact]
        public void GeneratedStatementsChangeRowsAndLogLocalSync()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            // Passing true with a key column and value logs the insert in LocalSync;
            // ExecuteNonQuery returns the affected row count.
            Assert.Equal(1, db.ExecuteNonQuery(generator.GenerateInsert("Customer", new[] { new SQLiteParameter("@CustomerId", first), new SQLiteParameter("@Name", "B") }, true, "CustomerId", first.ToString())));
            // With false the insert is not logged, so every LocalSync row checked below belongs to
            // first.
            db.ExecuteScalar(generator.GenerateInsert("Customer", new[] { new SQLiteParameter("@CustomerId", second), new SQLiteParameter("@Name", "A") }, false));
            db.ExecuteScalar(generator.GenerateUpdate("Customer", new[] { new SQLiteParameter("@CustomerId", first), new SQLiteParameter("@Name", "C") }, true, "CustomerId=@CustomerId", "CustomerId", first.ToString()));

            // Rows A and C both pass Name <> X; with a limit of "1" and order by Name, getting C
            // back means the true flag sorts descending.
            DataTable ordered = db.Select(generator.GenerateSelect("Customer", "Name", "1", "Name <> @Name", "Name", true, new[] { new SQLiteParameter("@Name", "X") }));
            Assert.Equal("C", Assert.Single(ordered.Rows.Cast<DataRow>()).Field<string>("Name"));
            Assert.Equal(new[] { "A", "C" }, db.Select(generator.GenerateSelect("Customer", "Name", orderBy: "Name")).Rows.Cast<DataRow>().Select(r => (string)r["Name"]));

            Assert.Equal(1, db.ExecuteNonQuery(generator.GenerateDelete("Customer", true, "CustomerId = @CustomerId", new[] { new SQLiteParameter("@CustomerId", first) }, "CustomerId", first.ToString())));
            // Keys are stored as text, so the scalar comes back as the Guid's string form.
            Assert.Equal(second.ToString(), db.ExecuteScalar(generator.GenerateComplexSelect("SELECT CustomerId FROM Customer")));

            DataTable log = db.Select(generator.GenerateSelect("LocalSync", "Action, ActionValue", orderBy: "rowid"));
            // SQLite returns INTEGER as a long, so the value is unboxed as long before the cast to
            // the enum; ordering by rowid gives the order of insertion.
            Assert.Equal(new[] { LocalQueryAction.Insert, LocalQueryAction.Update, LocalQueryAction.Delete }, log.Rows.Cast<DataRow>().Select(r => (LocalQueryAction)(long)r["Action"]));
            Assert.All(log.Rows.Cast<DataRow>(), r => Assert.Equal(first.ToString(), r["ActionValue"]));
        }

        [Fact]
        public void TransactionWithAFailingStatementLeavesNothing()
        {
            Guid id = Guid.NewGuid();
            // The second insert targets a table that doesn't exist, so the transaction throws
            // partway through.
            Assert.ThrowsAny<Exception>(() => db.ExecuteTransaction(new List<SQLiteQuery>
            {
                generator.GenerateInsert("Customer", new[] { new SQLiteParameter("@CustomerId", id) }, true, "CustomerId", id.ToString()),
                generator.GenerateInsert("Missing", new[] { new SQLiteParameter("@MissingId", id) }, true, "MissingId", id.ToString())
            }));

            // Neither the first customer nor its LocalSync row survives, so the data and its log
            // row were rolled back together.
            Assert.Empty(Rows<Customer>("Customer"));
            Assert.Equal(0, db.Select(generator.GenerateSelect("LocalSync", "*")).Rows.Count);
        }
    }
}
