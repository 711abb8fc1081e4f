/*
 * Labels a database with a name the caller supplies, such as one of the two label constants, and
 * holds its database name and file name taken from the first row of a query result. Equality and
 * hashing cover all three strings.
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
	public class DatabaseStaticInfo : IStateItem
	{
		public const string CONFIG_DATABASE_INFO = "Config Database";
		public const string LOG_DATABASE_INFO = "Log Database";

		public DatabaseStaticInfo(String infoName, DataTable table)
		{
			InfoName = infoName;
			// Field<String> gives null for a DBNull cell. An empty table throws on Rows[0], and a
			// cell that is not a string throws an invalid cast.
			Name = table.Rows[0].Field<String>("DbName");
			FileName = table.Rows[0].Field<String>("FileName");
		}

		[DataMember]
		public String InfoName { get; private set; }

		[DataMember]
		public String Name { get; set; }

		[DataMember]
		public String FileName { get; set; }

		public override string ToString()
		{
			return Name + "/" + FileName;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			DatabaseStaticInfo other = obj as DatabaseStaticInfo;
			if (other == null)
				return false;
			return InfoName == other.InfoName && Name == other.Name && FileName == other.FileName;
		}

		public override int GetHashCode()
		{
			return Utilities.Utilities.AggregateHashCodeFor(new object[]
			{
				InfoName,
				Name,
				FileName
			});
		}

		/// <summary>
		/// Renders the label as a heading, followed by the name and file name indented one level.
		/// </summary>
		public void ToStrings(IList<String> list, int level)
		{
			list.Add(StateItem.GetPadding(level) + InfoName);
			String padding = StateItem.GetPadding(level + 1);
			list.Add(padding + StateItem.NameAndValue(ResourceManager.GetString("ComponentState_DatabaseInfo_Name"), Name));
			list.Add(padding + StateItem.NameAndValue(ResourceManager.GetString("ComponentState_DatabaseInfo_FileName"), FileName));
		}
	}
}
