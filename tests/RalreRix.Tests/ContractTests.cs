/*
 * Checks that ToContract on Location, Sync and ServiceResponse carries each value over to its
 * contract type.
 */
using System;
using RalreRix.DataContracts;
using RalreRix.Entities;
using Xunit;

namespace RalreRix.Tests
{
    public class ContractTests
    {
        [Fact]
        public void ToContractCopiesEveryValue()
        {
            // DateTime here is a tick count held as a long, not a DateTime value.
            LocationContract location = new Location { Lattitude = 52.37m, Longitude = 4.89m, DateTime = 638000000000000000 }.ToContract();
            Assert.Equal(new[] { 52.37m, 4.89m }, new[] { location.Lattitude, location.Longitude });
            Assert.Equal(638000000000000000, location.DateTime);

            // Every field gets a value other than its default, including a negative Action, so a
            // field left unset during the copy changes the tuple and fails the test.
            Sync sync = new Sync
            {
                Version = 7, ActionTable = "Customer", ActionColumn = "CustomerId", ActionValue = Guid.NewGuid(), Action = -1,
                ActionTime = 42, ActionUserId = Guid.NewGuid(), ActionUserDeviceId = Guid.NewGuid(), SerializedEntityToSync = "{}"
            };
            SyncContract contract = sync.ToContract();
            // Comparing nine-member tuples checks all the Sync fields in one assert, and a failure
            // shows both tuples in full.
            Assert.Equal(
                (sync.Version, sync.ActionTable, sync.ActionColumn, sync.ActionValue, sync.Action, sync.ActionTime, sync.ActionUserId, sync.ActionUserDeviceId, sync.SerializedEntityToSync),
                (contract.Version, contract.ActionTable, contract.ActionColumn, contract.ActionValue, contract.Action, contract.ActionTime, contract.ActionUserId, contract.ActionUserDeviceId, contract.SerializedEntityToSync));

            ServiceResponseContract response = new ServiceResponse { Success = true, ErrorMessage = "none" }.ToContract();
            Assert.True(response.Success);
            Assert.Equal("none", response.ErrorMessage);
        }
    }
}
