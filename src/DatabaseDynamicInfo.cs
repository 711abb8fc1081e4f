/*
 * Combines a space snapshot, two read/write counter snapshots and a connection count into one
 * named database status item. The read and write figures are differences between the two counter
 * snapshots, so the earlier snapshot must be passed first to get activity over the interval.
 * Rendering gives a heading line and then four indented name/value lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;
using Solrovia.Diagnostics;
using Solrovia.Management;
using Solrovia.ResourceManagement;
using Solrovia.Utilities;

namespace Solrovia.ComponentState
{
	[Serializable, DataContract]
	public class DatabaseDynamicInfo : IStateItem
	{
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType, null);

		/// <summary>
		/// The snapshot arguments are structs, so none of them can be null; only infoName may be.
		/// </summary>
		public DatabaseDynamicInfo(String infoName, DatabaseSpaceSnapshot spaceSnapshot, DatabaseReadWriteSnapshot readWriteSnapshot1, DatabaseReadWriteSnapshot readWriteSnapshot2, DatabaseConnectionsInfo connectionsInfo)
		{
			InfoName = infoName;
			TotalSpace = spaceSnapshot.TotalSpace;
			FreeSpace = spaceSnapshot.FreeSpace;
			// For example, 1,000 reads in the first snapshot and 1,250 in the second give 250; if
			// the snapshots are swapped, the result is -250.
			NumberReads = readWriteSnapshot2.NumberReads - readWriteSnapshot1.NumberReads;
			BytesRead = readWriteSnapshot2.BytesRead - readWriteSnapshot1.BytesRead;
			NumberWrites = readWriteSnapshot2.NumberWrites - readWriteSnapshot1.NumberWrites;
			BytesWritten = readWriteSnapshot2.BytesWritten - readWriteSnapshot1.BytesWritten;
			NumConnections = connectionsInfo.NumConnections;
		}

		[DataMember]
		public String InfoName { get; private set; }

		[DataMember]
		public int TotalSpace { get; private set; }

		[DataMember]
		public int FreeSpace { get; private set; }

		[DataMember]
		public long NumberReads { get; private set; }

		[DataMember]
		public long BytesRead { get; private set; }

		[DataMember]
		public long NumberWrites { get; private set; }

		[DataMember]
		public long BytesWritten { get; private set; }

		[DataMember]
		public int NumConnections { get; private set; }

		public void ToStrings(IList<String> list, int level)
		{
			list.Add(StateItem.GetPadding(level) + InfoName);
			String padding = StateItem.GetPadding(level + 1);
			// Space is shown as total/free in whole megabytes, reads as count/bytes and writes as
			// count/bytes.
			list.Add(padding + StateItem.NameAndValue(ResourceManager.GetString("ComponentState_DatabaseInfo_Space"), String.Format("{0}/{1}", TotalSpace, FreeSpace)));
			list.Add(padding + StateItem.NameAndValue(ResourceManager.GetString("ComponentState_DatabaseInfo_Reads"), String.Format("{0}/{1}", NumberReads, BytesRead)));
			list.Add(padding + StateItem.NameAndValue(ResourceManager.GetString("ComponentState_DatabaseInfo_Writes"), String.Format("{0}/{1}", NumberWrites, BytesWritten)));
			list.Add(padding + StateItem.NameAndValue(ResourceManager.GetString("ComponentState_DatabaseInfo_NumConnections"), NumConnections));
		}

		public override string ToString()
		{
			return InfoName + TotalSpace.ToString() + "/" + FreeSpace.ToString() + " " + NumberReads.ToString() + "/" + BytesRead.ToString() + " " + NumberWrites.ToString() + "/" + BytesWritten.ToString() + "/" + NumConnections.ToString();
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			DatabaseDynamicInfo other = obj as DatabaseDynamicInfo;
			if (other == null)
				return false;
			// All eight values must match, including the connection count and the interval deltas,
			// so two readings over different intervals differ.
			return InfoName == other.InfoName && TotalSpace == other.TotalSpace && FreeSpace == other.FreeSpace && NumberReads == other.NumberReads && BytesRead == other.BytesRead && NumberWrites == other.NumberWrites && BytesWritten == other.BytesWritten && NumConnections == other.NumConnections;
		}

		/// <summary>
		/// Hashes the same eight values that Equals compares.
		/// </summary>
		public override int GetHashCode()
		{
			return Utilities.Utilities.AggregateHashCodeFor(new object[]
			{
				InfoName,
				TotalSpace,
				FreeSpace,
				NumberReads,
				BytesRead,
				NumberWrites,
				BytesWritten,
				NumConnections
			});
		}
	}
}
