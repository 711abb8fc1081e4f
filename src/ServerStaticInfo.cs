/*
 * Records the server and service names plus SQL, product and OS version strings, set directly or
 * from the first row of a query result table. Only the server and service names appear in the
 * rendered line, but all five strings take part in equality and hashing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Solrovia.Management;
using Solrovia.ResourceManagement;
using Solrovia.Utilities;

namespace Solrovia.ComponentState
{
	[Serializable, DataContract]
	public class ServerStaticInfo : IStateItem
	{
		public ServerStaticInfo(string serverName, string serviceName, string sqlVersion, string productVersion, string osVersion)
		{
			ServerName = serverName;
			ServiceName = serviceName;
			SqlVersion = sqlVersion;
			ProductVersion = productVersion;
			OsVersion = osVersion;
		}

		/// <summary>
		/// Reads row 0 only, and an empty table throws on Rows[0]. The as string casts turn DBNull
		/// or non-string cells into null rather than throwing.
		/// </summary>
		public ServerStaticInfo(DataTable table)
			: this(
				table.Rows[0]["ServerName"] as string, 
				table.Rows[0]["ServiceName"] as string, 
				table.Rows[0]["SQLVersion"] as string,
				table.Rows[0]["ProductVersion"] as string,
				table.Rows[0]["OSVersion"] as string)
		{
			
		}

		[DataMember]
		public string ServerName { get; private set; }

		[DataMember]
		public string ServiceName { get; private set; }

		[DataMember]
		public string SqlVersion { get; private set; }

		[DataMember]
		public string ProductVersion { get; private set; }

		[DataMember]
		public string OsVersion { get; private set; }

		public void ToStrings(IList<string> list, int level)
		{
			// Shows server:service under a localized label, and the version strings are left out
			// of the display.
			list.Add(StateItem.GetPadding(level) + StateItem.NameAndValue(ResourceManager.GetString("ComponentState_ServerStaticInfo"), ServerName + ":" + ServiceName));
		}

		public override string ToString()
		{
			return ServerName + ":" + ServiceName;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			ServerStaticInfo other = obj as ServerStaticInfo;
			if (other == null)
				return false;
			// String == compares ordinally, and two null values count as equal.
			return ServerName == other.ServerName && ServiceName == other.ServiceName && SqlVersion == other.SqlVersion && ProductVersion == other.ProductVersion && OsVersion == other.OsVersion;
		}

		public override int GetHashCode()
		{
			return Utilities.Utilities.AggregateHashCodeFor(new object[]
			{
				ServerName,
				ServiceName,
				SqlVersion,
				ProductVersion,
				OsVersion
			});
		}
	}
}
