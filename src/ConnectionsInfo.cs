/*
 * Holds the online state of a component's connections, each naming an address and a port group,
 * and renders them under an active-connections heading. A lookup pulls this list out of a
 * component state item. It returns an empty list when the item has none and null only when the
 * input is not a component state item. Equality compares connections by value and in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Solrovia.Emcs.MessageBus;
using Solrovia.Management;
using Solrovia.ResourceManagement;
using Solrovia.Utilities;

namespace Solrovia.ComponentState
{
	[Serializable, DataContract]
	public class ConnectionsInfo : IStateItem
	{
		public ConnectionsInfo(ConnectionInfo[] connections = null)
		{
			// A null argument becomes an empty array, so Connections is not null after
			// construction; Equals, GetHashCode and ToStrings read Length and enumerate it without
			// a check.
			Connections = connections ?? new ConnectionInfo[0];
		}

		[DataMember]
		public ConnectionInfo[] Connections { get; private set; }

		public static ConnectionsInfo GetConnectionsInfo(IStateItem stateItem)
		{
			ComponentStateItem componentStateItem = stateItem as ComponentStateItem;
			if (componentStateItem == null)
				return null;
			// Takes the first ConnectionsInfo among the sub items; when there is none, an empty
			// instance stands in so callers get a list rather than null.
			ConnectionsInfo value = componentStateItem.SubItems.FirstOrDefault(subItem => subItem is ConnectionsInfo) as ConnectionsInfo;
			if (value == null)
				value = new ConnectionsInfo(null);
			return value;
		}

		public void ToStrings(IList<String> list, int level)
		{
			list.Add(StateItem.GetPadding(level) + ResourceManager.GetString("ComponentState_ActiveConnections"));
			String padding = StateItem.GetPadding(level + 1);
			// Each line reads address:portgroup=state, and an offline connection carries red, bold
			// markup in place of the plain word.
			foreach (ConnectionInfo connection in Connections)
				list.Add(String.Format("{0}{1}:{2}={3}", padding, connection.Address, connection.PortGroupName, connection.Online ? "Online" : "<color=red><strong>Offline"));
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			ConnectionsInfo other = obj as ConnectionsInfo;
			if (other == null)
				return false;
			if (Connections.Length != other.Connections.Length)
				return false;
			for (int index = 0; index < Connections.Length; index++)
			{
				if (!Connections[index].Equals(other.Connections[index]))
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			return Utilities.Utilities.AggregateHashCodeFor(Connections);
		}
	}
	[Serializable, DataContract]
	public class ConnectionInfo
	{
		public ConnectionInfo(BaseLogicalAddress address, CompoundId portGroupId, bool online)
		{
			Address = address;
			PortGroupId = portGroupId;
			// The port group name starts empty and stays settable, so the display name can be
			// filled in after construction.
			PortGroupName = "";
			Online = online;
		}

		[DataMember]
		public BaseLogicalAddress Address { get; private set; }

		[DataMember]
		public CompoundId PortGroupId { get; private set; }

		[DataMember]
		public string PortGroupName { get; set; }

		[DataMember]
		public bool Online { get; private set; }

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			ConnectionInfo other = obj as ConnectionInfo;
			if (other == null)
				return false;
			if (Address != other.Address || PortGroupId != other.PortGroupId || Online != other.Online)
				return false;
			// The name is compared only when both sides have one, so an empty name matches any
			// name. For example, "" and "Doors" count as equal when the address, port group id and
			// online flag agree.
			if (!string.IsNullOrEmpty(PortGroupName) && !string.IsNullOrEmpty(other.PortGroupName) && PortGroupName != other.PortGroupName)
				return false;
			return true;
		}

		public override int GetHashCode()
		{
			return Utilities.Utilities.AggregateHashCodeFor(new object[]
			{
				Address,
				PortGroupId,
				Online
			});
		}

		public override string ToString()
		{
			// Offline is marked with a red color tag, which matches the markup in the list
			// rendering.
			return Address.ToString() + ":" + PortGroupName + " : " + (this.Online ? "Online" : "<color=red>Offline");
		}
	}
}
