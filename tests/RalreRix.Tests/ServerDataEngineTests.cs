using RalreRix.ServerDatabase;
using Xunit;

namespace RalreRix.Tests
{
    public class ServerDataEngineTests
    {
        [Fact]
        public void FailuresSetLastExceptionAndReturnNothing()
        {
            // No SQL Server can be had here: the engine points at a port on this machine where nothing listens.
            ServerDataEngine engine = new ServerDataEngine { Server = "127.0.0.1," + ServerDBHelperTests.FreePort(), DatabaseName = "Central", UserName = "sa", Password = "x" };

            Assert.Null(engine.GetDataTable("SELECT 1", null));
            Assert.NotNull(engine.LastException);
            engine.LastException = null;
            Assert.Equal(0, engine.ExecuteNonQuery("DELETE FROM Customer", null));
            Assert.NotNull(engine.LastException);
            engine.LastException = null;
            Assert.Null(engine.ExecuteScalar("SELECT 1", null));
            Assert.NotNull(engine.LastException);
        }
    }
}
