/*
 * Summarises SQL replication for one named publication. It records whether the result set has any
 * tables and, for each subscriber server and database, the sum of pending deletes, inserts and
 * updates. The constructor seeds every subscriber of the publication at zero from the second
 * table, then adds pending counts from the third. Rendering marks any non-zero count in red, and
 * equality compares the flag and the subscriptions in order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Solrovia.Management;
using Solrovia.ResourceManagement;
using Solrovia.Utilities;

namespace Solrovia.ComponentState
{
	[Serializable, DataContract]
	public class ServerDynamicInfo : IStateItem
	{
		public const string PUBLICATION_NAME = "SolroviaTables";

		[Serializable, DataContract]
		public class Subscription
		{
			public Subscription(string subscriber, string subscriberDatabase, int numPendingChanges)
			{
				Subscriber = subscriber;
				SubscriberDatabase = subscriberDatabase;
				NumPendingChanges = numPendingChanges;
			}

			[DataMember]
			public string Subscriber { get; private set; }

			[DataMember]
			public string SubscriberDatabase { get; private set; }

			[DataMember]
			public int NumPendingChanges { get; private set; }

			public override string ToString()
			{
				// A zero count is shown plainly; any other count gets red, bold markup so that
				// pending changes stand out.
				String warningFormat = NumPendingChanges == 0 ? "{0}" : "<color=red><strong>{0}";
				String numPendingChanges = String.Format(warningFormat, NumPendingChanges);

				return String.Format("{0}.{1}={2}", Subscriber, SubscriberDatabase, numPendingChanges);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(this, obj))
					return true;
				Subscription other = obj as Subscription;
				if (other == null)
					return false;
				return Subscriber == other.Subscriber && SubscriberDatabase == other.SubscriberDatabase && NumPendingChanges == other.NumPendingChanges;
			}

			public override int GetHashCode()
			{
				return Utilities.Utilities.AggregateHashCodeFor(new object[]
				{
					Subscriber,
					SubscriberDatabase,
					NumPendingChanges
				});
			}
		}

		public ServerDynamicInfo(DataSet dataSet)
		{
			// This default means that a data set with no tables yields IsPublicationPresent false
			// and no subscriptions.
			Subscriptions = new Subscription[0];
			if (dataSet.Tables.Count == 0)
				return;
			
			Debug.Assert(dataSet.Tables.Count >= 3);
			IsPublicationPresent = true;

			// Keys are (server, database) tuples, which compare by value, so rows naming the same
			// pair share one entry.
			IDictionary<Tuple<String, String>, int> subscriptions = new Dictionary<Tuple<String, String>, int>();

			foreach (DataRow row in dataSet.Tables[1].Rows)
			{
				var subscriber = new Tuple<String, String>(row["subscriber"] as string, row["subscriber_db"] as string);
				String publication = row["publication"] as string;
				// Rows for other publications are ignored, and a repeated pair is simply reset to
				// zero before any pending counts are added.
				if (publication == PUBLICATION_NAME)
					subscriptions[subscriber] = 0;
			}

			// Each matching row adds its deletes plus its inserts and updates; for example, 2 and
			// 5 add 7 to that subscriber's total. The (int) casts unbox, so the cells must hold
			// int values.
			foreach (DataRow row in dataSet.Tables[2].Rows)
			{
				String publication = row["pub_name"] as string;
				if (publication != PUBLICATION_NAME)
					continue;
				var subscriber = new Tuple<String, String>(row["destination_server"] as string, row["destination_db_name"] as string);
				subscriptions[subscriber] += // will fail if subscriber is not known
					(int)row["pending_deletes"] +
					(int)row["pending_ins_and_upd"];
			}

			Subscriptions = subscriptions.Select(pc => new Subscription(pc.Key.Item1, pc.Key.Item2, pc.Value)).ToArray();
		}

		[DataMember]
		public bool IsPublicationPresent { get; private set; }

		[DataMember]
		public Subscription[] Subscriptions { get; private set; }

		public void ToStrings(IList<string> list, int level)
		{
			list.Add(StateItem.GetPadding(level) + StateItem.NameAndValue(ResourceManager.GetString("ComponentState_ServerDynamicInfo_Publication"),
				IsPublicationPresent ? ResourceManager.GetString("ComponentState_ServerDynamicInfo_PublicationExists") : ResourceManager.GetString("ComponentState_ServerDynamicInfo_PublicationNotFound")));

			// The subscriptions heading and its lines appear only when at least one subscription
			// exists.
			if (Subscriptions.Any())
			{
				list.Add(StateItem.GetPadding(level) + ResourceManager.GetString("ComponentState_ServerDynamicInfo_Subscriptions"));
				foreach (Subscription subscription in Subscriptions)
					list.Add(StateItem.GetPadding(level + 1) + subscription);
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// A compact form gives Yes or No for the publication, then each subscription's own
			// text.
			stringBuilder.AppendFormat("Publication={0}", IsPublicationPresent ? "Yes" : "No");
			if (Subscriptions.Any())
			{
				stringBuilder.Append(" Subscriptions= ");
				foreach (Subscription subscription in Subscriptions)
					stringBuilder.AppendFormat(" {0}", subscription);
			}
			return stringBuilder.ToString();
		}
		
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			ServerDynamicInfo other = obj as ServerDynamicInfo;
			if (other == null)
				return false;
			if (IsPublicationPresent != other.IsPublicationPresent)
				return false;
			if (Subscriptions.Length != other.Subscriptions.Length)
				return false;
			for (int index = 0; index < Subscriptions.Length; index++)
			{
				if (!Subscriptions[index].Equals(other.Subscriptions[index]))
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			return Utilities.Utilities.AggregateHashCodeFor(new object[]
			{
				IsPublicationPresent,
				Subscriptions
			});
		}
	}
}
