/*
 * Builds a full ComponentStateItem holding one of each sub-item type, using hand-made DataTables
 * and DataSets. It then checks value equality, the indented text produced by ToStrings, and round
 * trips through DataContractSerializer and the binary formatter. Smaller tests cover
 * ServerDynamicInfo built from a DataSet with no tables, ConnectionInfo equality when port group
 * names differ, and the null or empty answers of the lookup helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Solrovia.ComponentState;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;
using Solrovia.Management;
using Solrovia.Serialization;
using Xunit;

namespace Solrovia.ComponentState.Tests
{
    public class StateItemTests
    {
        /// <summary>
        /// Takes alternating column names and values and returns a one-row table. Each column's
        /// type is the runtime type of its value. An odd trailing argument is ignored by the
        /// integer division, and a null value would throw at GetType.
        /// </summary>
        private static DataTable table(params object[] namesAndValues)
        {
            var result = new DataTable();
            var row = new object[namesAndValues.Length / 2];
            for (var i = 0; i < row.Length; i++)
            {
                result.Columns.Add((string)namesAndValues[2 * i], namesAndValues[2 * i + 1].GetType());
                row[i] = namesAndValues[2 * i + 1];
            }
            result.Rows.Add(row);
            return result;
        }

        /// <summary>
        /// Always builds three tables in a fixed order: an empty table at index 0, subscriptions at
        /// index 1 with one row for PUBLICATION_NAME and one for another publication, and pending
        /// rows at index 2. The pending counts are typed int.
        /// </summary>
        private static DataSet replication(params object[][] pendingRows)
        {
            var dataSet = new DataSet();
            dataSet.Tables.Add(new DataTable());
            var subscriptions = dataSet.Tables.Add();
            subscriptions.Columns.Add("subscriber");
            subscriptions.Columns.Add("subscriber_db");
            subscriptions.Columns.Add("publication");
            subscriptions.Rows.Add("Replica", "ReplicaDb", ServerDynamicInfo.PUBLICATION_NAME);
            subscriptions.Rows.Add("Other", "OtherDb", "OtherTables");
            var pending = dataSet.Tables.Add();
            pending.Columns.Add("pub_name");
            pending.Columns.Add("destination_server");
            pending.Columns.Add("destination_db_name");
            pending.Columns.Add("pending_deletes", typeof(int));
            pending.Columns.Add("pending_ins_and_upd", typeof(int));
            foreach (var row in pendingRows)
                pending.Rows.Add(row);
            return dataSet;
        }

        private static ComponentStateItem fullState()
        {
            var state = new ComponentStateItem(new BaseLogicalAddress("Component"));
            state.SubItems.Add(new ServerStaticInfo(table("ServerName", "Db1", "ServiceName", "MSSQL", "SQLVersion", "15.0", "ProductVersion", "2.1", "OSVersion", "Linux")));
            // Only the row for PUBLICATION_NAME shows up in the rendering. Its 2 pending deletes
            // plus 5 inserts/updates render as 7 for Replica.ReplicaDb; the OtherTables row (9, 9)
            // does not appear.
            state.SubItems.Add(new ServerDynamicInfo(replication(
                new object[] { ServerDynamicInfo.PUBLICATION_NAME, "Replica", "ReplicaDb", 2, 5 },
                new object[] { "OtherTables", "Other", "OtherDb", 9, 9 })));
            state.SubItems.Add(new DatabaseStaticInfo("Main", table("DbName", "MainDb", "FileName", "/data/main.mdf")));
            // The two read/write snapshots render as differences: reads 1250-1000=250, bytes read
            // 9000-8000=1000, writes 15-10=5, bytes written 120-80=40. The total size of 100.7 MB
            // renders as 100.
            state.SubItems.Add(new DatabaseDynamicInfo("Main",
                new DatabaseSpaceSnapshot(table("TotalSizeMb", 100.7m, "FreeSizeMb", 40m)),
                new DatabaseReadWriteSnapshot(table("NumberReads", 1000L, "BytesRead", 8000L, "NumberWrites", 10L, "BytesWritten", 80L)),
                new DatabaseReadWriteSnapshot(table("NumberReads", 1250L, "BytesRead", 9000L, "NumberWrites", 15L, "BytesWritten", 120L)),
                new DatabaseConnectionsInfo(table("NumConnections", 3))));
            // The false flag renders as "Offline" in red markup.
            state.SubItems.Add(new ConnectionsInfo(new[] { new ConnectionInfo(new BaseLogicalAddress("Door"), new CompoundId(1, 2), false) }));
            state.SubItems.Add(new ProtocolServicePortsInfo(new[] { Tuple.Create(5000, "Doors"), Tuple.Create(5001, "Lifts") }));
            state.SubItems.Add(new ClientStatusesInfo(new[] { new ClientStatus(new BaseLogicalAddress("Client"), "Running") }));
            state.SubItems.Add(new SubscribersMessageQueueSizeInfo(new[] { new SubscriberMessageQueueSizeInfo("Subscriber", 7) }));
            return state;
        }

        /// <summary>
        /// Starts at indent 0. As the expected lines show, each nesting level adds two spaces.
        /// </summary>
        private static List<string> render(IStateItem item)
        {
            var lines = new List<string>();
            item.ToStrings(lines, 0);
            return lines;
        }

        [Fact]
        public void StateItemsRenderCompareByValueAndSurviveBinaryFormatter()
        {
            var state = fullState();
            // Two independently built states compare equal, so equality is by value, not by
            // reference.
            Assert.Equal(fullState(), state);

            var lines = render(state);
            // Sub-item headers sit at two spaces and their details at four. Values flagged as
            // problems carry the color and strong markup inline.
            Assert.Equal(new[]
            {
                "ComponentStateRoot: Component",
                "  Server: Db1:MSSQL",
                "  Publication: Exists",
                "  Subscriptions",
                "    Replica.ReplicaDb=<color=red><strong>7",
                "  Main",
                "    Name: MainDb",
                "    File name: /data/main.mdf",
                "  Main",
                "    Total/free space (MB): 100/40",
                "    Reads/bytes read: 250/1000",
                "    Writes/bytes written: 5/40",
                "    Connections: 3",
                "  Active connections",
                "    Door:=<color=red><strong>Offline",
                "  Protocol service ports",
                "    5000:Doors 5001:Lifts",
                "  Client statuses",
                "    Client=Running",
                "  Message queue sizes",
                "    Subscriber: 7",
            }, lines);

            // SubItems holds the items by a base type, so their runtime types are passed as known
            // types. Without them the serializer cannot write or read the concrete items.
            var serializer = new DataContractSerializer(typeof(ComponentStateItem), state.SubItems.Select(item => item.GetType()));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, state);
                // Rewinds the stream, otherwise ReadObject would start at the end of what was just
                // written.
                stream.Position = 0;
                var contractCopy = (ComponentStateItem)serializer.ReadObject(stream);
                Assert.Equal(state, contractCopy);
                Assert.Equal(render(state), render(contractCopy));
            }

            // These two items are added only before the binary formatter round trip, and the copy
            // is compared by its rendered lines rather than by Equals.
            state.SubItems.Add(new InterComponentInfo(new InterComponentTimingInfo(12, -3), new InterComponentCallsInfo(4, 5)));
            state.SubItems.Add(new SystemStateInfo(new MemoryMeter().GetMemoryStatus(), 17));
            var copy = SerializationUtil.DeserializeFromByteArrayUsingBinaryFormatter<ComponentStateItem>(
                SerializationUtil.SerializeToByteArrayUsingBinaryFormatter(state));
            Assert.Equal(render(state), render(copy));
        }
            [Fact]
        public void ServerDynamicInfoWithoutTablesHasNoPublication()
        {
            // A DataSet without tables renders as "Publication: Not found".
            var empty = new ServerDynamicInfo(new DataSet());
            Assert.Equal(new[] { "Publication: Not found" }, render(empty));
            // A replication set whose tables exist but hold no pending rows still differs from one
            // with no tables. A pending row for the publication makes it differ again.
            Assert.NotEqual(new ServerDynamicInfo(replication()), empty);
            Assert.NotEqual(new ServerDynamicInfo(replication(new object[] { ServerDynamicInfo.PUBLICATION_NAME, "Replica", "ReplicaDb", 0, 1 })),
                new ServerDynamicInfo(replication()));
        }

        [Fact]
        public void AnEmptyPortGroupNameMatchesAnyName()
        {
            // Shows that an unnamed port group equals a named one and hashes the same, as Equals
            // requires. Two different names are unequal, and a different CompoundId is unequal
            // regardless of name.
            var unnamed = new ConnectionInfo(new BaseLogicalAddress("Door"), new CompoundId(1, 2), true);
            var doors = new ConnectionInfo(new BaseLogicalAddress("Door"), new CompoundId(1, 2), true) { PortGroupName = "Doors" };
            var lifts = new ConnectionInfo(new BaseLogicalAddress("Door"), new CompoundId(1, 2), true) { PortGroupName = "Lifts" };
            Assert.Equal(unnamed, doors);
            Assert.Equal(unnamed.GetHashCode(), doors.GetHashCode());
            Assert.NotEqual(doors, lifts);
            Assert.NotEqual(new ConnectionInfo(new BaseLogicalAddress("Door"), new CompoundId(1, 3), true), unnamed);
        }

        [Fact]
        public void LookupsFindWhatIsThereAndAnswerAsDocumentedWhenNot()
        {
            var state = fullState();
            // FindSubItem returns the first sub-item of the type that matches the predicate, or
            // null if none does. With no predicate it returns null when the type is absent.
            Assert.Equal("Main", state.FindSubItem<DatabaseDynamicInfo>(info => info.NumConnections == 3).InfoName);
            Assert.Null(state.FindSubItem<DatabaseDynamicInfo>(info => info.NumConnections == 4));
            Assert.Null(state.FindSubItem<SystemStateInfo>());
            // A ConnectionsInfo on its own has no sub-items, so the lookup returns null.
            Assert.Null(new ConnectionsInfo().FindSubItem<ConnectionsInfo>());

            // On a root item the helper returns its connections. On a non-root item it returns
            // null, and on a root without a ConnectionsInfo it returns an empty list rather than
            // null.
            Assert.Equal("Door", ConnectionsInfo.GetConnectionsInfo(state).Connections[0].Address.ToString());
            Assert.Null(ConnectionsInfo.GetConnectionsInfo(new ConnectionsInfo()));
            Assert.Empty(ConnectionsInfo.GetConnectionsInfo(new ComponentStateItem(state.ComponentAddress)).Connections);

            // GetClientStatuses follows the same three cases: the statuses, null for a non-root
            // item, and empty for a root that has none.
            Assert.Equal(new[] { new ClientStatus(new BaseLogicalAddress("Client"), "Running") }, ClientStatusesInfo.GetClientStatuses(state));
            Assert.Null(ClientStatusesInfo.GetClientStatuses(new ConnectionsInfo()));
            Assert.Empty(ClientStatusesInfo.GetClientStatuses(new ComponentStateItem(state.ComponentAddress)));
        }
    }
}
