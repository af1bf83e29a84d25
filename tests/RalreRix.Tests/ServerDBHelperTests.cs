/*
 * Each test starts its own in-process StandIn server on a free local port and drives it only
 * through ServerDBHelper. The server's users come from its users.json file; these tests expect
 * users anna and bart, and expect anna to have access to Main. One test covers login, database
 * choice, user listing and logout, one covers saving, reading, deleting and the sync log, and one
 * covers server-side transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using RalreRix.DataContracts;
using RalreRix.Entities;
using RalreRix.ServerDatabase;
using Xunit;

namespace RalreRix.Tests
{
    public class ServerDBHelperTests : IDisposable
    {
        /// <summary>
        /// The id of a database that anna's seeded user record lists as available.
        /// </summary>
        private static readonly Guid Main = Guid.Parse("3b9e2f40-6c1d-4e7a-8f25-1a2b3c4d5e01");
        private readonly HttpListener server;
        private readonly string url;
        private readonly ServerDBHelper helper = new ServerDBHelper();

        public ServerDBHelperTests()
        {
            int port = FreePort();
            // Start returns the listener itself; Dispose closes it, which makes the serving
            // thread's wait fail, so that thread ends.
            server = CentralServer.StandIn.Start(port);
            url = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            server.Close();
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused port; the probe is stopped so that the
        /// server can bind the same port.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Builds the password from the user name, as the seeded users expect.
        /// </summary>
        private string Login(string user = "anna")
        {
            return helper.DoLogin(url + "Login", new RemoteUserContract { UserName = user, Password = user + "-pass" }).GeneratedTokenForUser;
        }

        [Fact]
        public void SessionLogsInSetsDatabaseListsUsersAndLogsOut()
        {
            Assert.True(helper.Ping(url + "Ping"));
            // A wrong password yields an empty contract: no token and an empty SessionId, rather
            // than an HTTP error.
            RemoteUserContract refused = helper.DoLogin(url + "Login", new RemoteUserContract { UserName = "anna", Password = "wrong" });
            Assert.Null(refused.GeneratedTokenForUser);
            Assert.Equal(Guid.Empty, refused.SessionId);

            RemoteUserContract anna = helper.DoLogin(url + "Login", new RemoteUserContract { UserName = "anna", Password = "anna-pass" });
            Assert.NotEqual(Guid.Empty, anna.SessionId);
            // The server clears the password in any user it sends back.
            Assert.Null(anna.Password);
            Assert.Contains(Main, anna.AvailableDatabases.Select(d => d.DatabaseId));
            string token = anna.GeneratedTokenForUser;

            Assert.True(helper.SetDatabase(url + "SetDatabase", Main, token));
            // A database id missing from anna's list is refused with false.
            Assert.False(helper.SetDatabase(url + "SetDatabase", Guid.Parse("3b9e2f40-6c1d-4e7a-8f25-1a2b3c4d5e03"), token));
            List<RemoteUserContract> users = helper.GetDatabaseUsers(url + "GetDatabaseUsers", Main, token);
            // Only users with access to Main are listed, in their seeded order.
            Assert.Equal(new[] { "anna", "bart" }, users.Select(u => u.UserName));
            Assert.All(users, u => Assert.Null(u.Password));

            Assert.True(helper.DoLogout(url + "Logout", token));
            // After logout the token matches no session: SetDatabase answers false, and
            // GetServerVersion gets a 401 that EnsureSuccessStatusCode turns into
            // HttpRequestException.
            Assert.False(helper.SetDatabase(url + "SetDatabase", Main, token));
            Assert.Throws<HttpRequestException>(() => helper.GetServerVersion(url + "GetServerVersion", token));
        }

        [Fact]
        public void EntitiesAreSavedReadDeletedAndLogged()
        {
            string token = Login();
            Customer acme = new Customer { CustomerId = Guid.NewGuid(), Name = "Acme", City = "Delft", IsActive = true };
            Customer beta = new Customer { CustomerId = Guid.NewGuid(), Name = "Beta" };
            Assert.True(helper.SaveEntity(url + "Save/Customer", acme, token).Success);
            Assert.True(helper.SaveEntity(url + "Save/Customer", beta, token).Success);

            List<Customer> read = helper.GetEntities<List<Customer>>(url + "Get/Customer", new List<Guid> { acme.CustomerId, beta.CustomerId }, token);
            // Beta's unset City and IsActive come back as null and false.
            Assert.Equal(new[] { ("Acme", "Delft", true), ("Beta", null, false) }, read.Select(c => (c.Name, c.City, c.IsActive)));

            Assert.True(helper.DeleteEntity(url + "Delete/Customer", acme, token).Success);
            // Get skips ids it doesn't hold, so the deleted Acme is simply missing rather than
            // causing an error.
            Assert.Equal(beta.CustomerId, Assert.Single(helper.GetEntities<List<Customer>>(url + "Get/Customer", new List<Guid> { acme.CustomerId, beta.CustomerId }, token)).CustomerId);

            List<SyncContract> log = helper.GetSync(url + "GetSync", 0, token);
            // Versions are counted from 1 in log order; Action is 1 for a save and -1 for a
            // delete.
            Assert.Equal(new[] { (1, 1, acme.CustomerId), (2, 1, beta.CustomerId), (3, -1, acme.CustomerId) }, log.Select(s => (s.Version, s.Action, s.ActionValue)));
            Assert.All(log, s => Assert.Equal(("Customer", "CustomerId"), (s.ActionTable, s.ActionColumn)));
            Assert.Equal(3, helper.GetServerVersion(url + "GetServerVersion", token));
            // GetSync returns only versions above the one given, so 2 leaves version 3 alone.
            Assert.Equal(3, Assert.Single(helper.GetSync(url + "GetSync", 2, token)).Version);

            // Save with an unknown token still gets a reply, with Success false and a message,
            // where the read routes throw instead.
            ServiceResponse notLive = helper.SaveEntity(url + "Save/Customer", beta, "not-a-token");
            Assert.False(notLive.Success);
            Assert.False(string.IsNullOrEmpty(notLive.ErrorMessage));
        }

        [Fact]
        public void TransactionHoldsChangesUntilCommit()
        {
            string token = Login();
            // Committing when no transaction was started fails.
            Assert.False(helper.CommitTransaction(url + "CommitTransaction", token).Success);

            Assert.True(helper.StartTransaction(url + "StartTransaction", token).Success);
            helper.SaveEntity(url + "Save/Customer", new Customer { CustomerId = Guid.NewGuid(), Name = "Held" }, token);
            // Inside a transaction the save is held, so nothing is logged yet.
            Assert.Empty(helper.GetSync(url + "GetSync", 0, token));

            Assert.True(helper.CommitTransaction(url + "CommitTransaction", token).Success);
            // The commit applies the held save and logs it.
            Assert.Equal("Customer", Assert.Single(helper.GetSync(url + "GetSync", 0, token)).ActionTable);
        }
    }
}
