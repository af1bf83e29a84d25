/*
 * Makes a fresh SQLite file, runs the local schema script, then adds a Customer table built from
 * Customer's public properties. It saves two customers, saving one of them twice, and prints the
 * Sync rows those saves left. It then logs in to the server at args[0], selects the first database
 * the user is offered, and sends each changed customer once. It reads those customers and the
 * server's sync log back, deletes the local Sync rows it sent, and logs out. Each step needs the
 * one before it: the saves need the tables, and the server calls need the token from the login.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using RalreRix.DataContracts;
using RalreRix.Entities;
using RalreRix.LocalDatabase;
using RalreRix.ServerDatabase;

namespace Example
{
    /// <summary>
    /// Keeps two customers in a new local file, then sends the pending ones to the central server.
    /// Usage: Example SERVER_URL FILE USER PASSWORD
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 1 when the login is refused and 0 after a full run; args are read by index, so
        /// fewer than four arguments throws before any work is done.
        /// </summary>
        public static int Main(string[] args)
        {
            string url = args[0], file = args[1];
            // File.Delete does nothing when the file is missing; removing an old file means the
            // schema and the Sync numbering start from an empty database.
            File.Delete(file);
            LocalDBHelper local = new LocalDBHelper();
            LocalQueryGenerator generator = new LocalQueryGenerator();
            // The user and device ids are new on each run; LocalDatabaseTests expects them as
            // ActionUserId and ActionUserDeviceId on every logged Sync row.
            local.Initialize("Data Source=" + file, Guid.NewGuid(), "Console", Guid.NewGuid());
            local.ExecuteNonQuery(new SQLiteQuery { Command = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LocalDatabase", "LocalSchema.sql")) });

            DataTable structure = new DataTable();
            structure.Columns.Add("TableName");
            structure.Columns.Add("ColumnName");
            structure.Columns.Add("DataType");
            // Guid properties become uniqueidentifier, bool becomes bit and any other type becomes
            // nvarchar(100); the generator turns these into TEXT, INTEGER and TEXT columns
            // respectively.
            foreach (var property in typeof(Customer).GetProperties())
            {
                structure.Rows.Add("Customer", property.Name, property.PropertyType == typeof(Guid) ? "uniqueidentifier" : property.PropertyType == typeof(bool) ? "bit" : "nvarchar(100)");
            }
            // All the generated CREATE statements run in one transaction, so if one fails none of
            // the tables is created.
            local.ExecuteTransaction(generator.GenerateCreateQueriesFromStructure(structure));
            Console.WriteLine("Local file " + file + " made with the Sync, LocalSync and Customer tables.");

            Customer acme = new Customer { CustomerId = Guid.NewGuid(), Name = "Acme", City = "Delft", IsActive = true };
            Customer beta = new Customer { CustomerId = Guid.NewGuid(), Name = "Beta", City = "Gouda", IsActive = true };
            local.SaveEntity(acme, "CustomerId", acme.CustomerId, true);
            local.SaveEntity(beta, "CustomerId", beta.CustomerId, true);
            // Beta is saved a second time after its city changes, so the same key is updated and
            // logged again: three Sync rows for two customers.
            beta.City = "Leiden";
            local.SaveEntity(beta, "CustomerId", beta.CustomerId, true);
            // Ordering by Version prints the rows in the order of the saves: here version 1 for
            // Acme and versions 2 and 3 for Beta.
            List<Sync> pending = local.SelectEntityList<Sync>(generator.GenerateSelect("Sync", "*", orderBy: "Version"));
            foreach (Sync sync in pending)
            {
                Console.WriteLine("Pending sync " + sync.Version + ": " + sync.ActionTable + " " + sync.ActionValue + " action " + sync.Action);
            }

            ServerDBHelper server = new ServerDBHelper();
            RemoteUserContract user = server.DoLogin(url + "Login", new RemoteUserContract { UserName = args[2], Password = args[3] });
            // A refused login still returns a contract, but with no token, so the token is checked
            // rather than the reply.
            if (String.IsNullOrEmpty(user.GeneratedTokenForUser))
            {
                Console.WriteLine("Login refused for " + args[2] + ".");
                return 1;
            }
            string token = user.GeneratedTokenForUser;
            Console.WriteLine("Logged in as " + user.FirstName + " " + user.LastName + ".");
            // First() throws when the user is offered no database.
            CustomerDatabase database = user.AvailableDatabases.First();
            Console.WriteLine("Database " + database.Name + " set: " + server.SetDatabase(url + "SetDatabase", database.DatabaseId, token));

            // Distinct collapses Beta's two Sync rows into one send; with versions 1 (Acme), 2 and
            // 3 (Beta), two customers go out.
            List<Guid> sent = pending.Select(s => s.ActionValue).Distinct().ToList();
            foreach (Guid id in sent)
            {
                // Each customer is read again from the local table, so Beta is sent with its
                // latest city, Leiden; Single throws when the key matches no row or several.
                Customer customer = local.SelectEntityList<Customer>(generator.GenerateSelect("Customer", "*", where: "CustomerId = @CustomerId", whereParameters: new[] { new SQLiteParameter("@CustomerId", id) })).Single();
                Console.WriteLine("Sent " + customer.Name + ": " + server.SaveEntity(url + "Save/Customer", customer, token).Success);
            }
            foreach (Customer customer in server.GetEntities<List<Customer>>(url + "Get/Customer", sent, token))
            {
                Console.WriteLine("Server has " + customer.Name + " in " + customer.City + ".");
            }
            // Version 0 asks for every log entry with a higher version, which is the whole server
            // log.
            foreach (SyncContract sync in server.GetSync(url + "GetSync", 0, token))
            {
                Console.WriteLine("Server sync " + sync.Version + ": " + sync.ActionTable + " " + sync.ActionValue + " action " + sync.Action);
            }
            Console.WriteLine("Server version: " + server.GetServerVersion(url + "GetServerVersion", token));

            pending.ForEach(sync => local.DeleteSync(sync));
            Console.WriteLine("Pending sync rows left: " + local.Select(generator.GenerateSelect("Sync", "*")).Rows.Count);
            // Logout comes last because every earlier server call needs the token.
            Console.WriteLine("Logged out: " + server.DoLogout(url + "Logout", token));
            return 0;
        }
    }
}
