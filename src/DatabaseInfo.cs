/*
 * Value structs that each read one row of a query result: database size in whole megabytes, read
 * and write counters, and a connection count. The database dynamic info takes one space snapshot,
 * two read/write snapshots and one connection count.
 */
using System;
using System.Data;

namespace Solrovia.ComponentState
{
	public struct DatabaseSpaceSnapshot
	{
		public DatabaseSpaceSnapshot(DataTable table)
			: this()
		{
			// The decimal megabyte figures are truncated toward zero, so 1234.75 becomes 1234. A
			// DBNull cell throws, because decimal is not nullable.
			TotalSpace = (int)table.Rows[0].Field<Decimal>("TotalSizeMb");
			FreeSpace = (int)table.Rows[0].Field<Decimal>("FreeSizeMb");
		}

		public int TotalSpace { get; set; }
		public int FreeSpace { get; set; }
		public override string ToString()
		{
			return TotalSpace.ToString() + "/" + FreeSpace.ToString();
		}
	}

	public struct DatabaseReadWriteSnapshot
	{
		public DatabaseReadWriteSnapshot(DataTable table)
			: this()
		{
			// Each counter cell must hold a long exactly; Field<long> throws on DBNull or on any
			// other numeric type.
			NumberReads = table.Rows[0].Field<long>("NumberReads");
			BytesRead = table.Rows[0].Field<long>("BytesRead");
			NumberWrites = table.Rows[0].Field<long>("NumberWrites");
			BytesWritten = table.Rows[0].Field<long>("BytesWritten");
		}

		public long NumberReads { get; set; }

		public long BytesRead { get; set; }

		public long NumberWrites { get; set; }

		public long BytesWritten { get; set; }

		public override string ToString()
		{
			return NumberReads.ToString() + "/" + BytesRead.ToString() + " " + NumberWrites.ToString() + "/" + BytesWritten.ToString();
		}
	}

	public struct DatabaseConnectionsInfo
	{
		public DatabaseConnectionsInfo(DataTable table)
			: this()
		{
			// The cell must be a non-null int, and only the first row is read.
			NumConnections = table.Rows[0].Field<int>("NumConnections");
		}

		public int NumConnections { get; set; }

		public override string ToString()
		{
			return NumConnections.ToString();
		}
	}
}
