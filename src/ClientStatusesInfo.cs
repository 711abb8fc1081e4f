/*
 * Carries the array of client statuses as one sub item of a component state tree.
 * GetClientStatuses reads that array back out of a ComponentStateItem root. ToStrings prints it
 * under a localized header. Equals and GetHashCode let two instances holding the same statuses
 * compare as equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Solrovia.ComponentState
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ClientStatusesInfo : Management.IStateItem
    {
        #region constructor
        public ClientStatusesInfo(Management.ClientStatus[] clientStatuses)
        {
            this.ClientStatuses = clientStatuses;
        }
        #endregion

        #region properties
        [System.Runtime.Serialization.DataMember] public Management.ClientStatus[] ClientStatuses { get; private set; }
        #endregion

        #region interface methods
        /// <summary>
        /// Returns null when the argument is not a ComponentStateItem. Returns an empty array when
        /// the root has no ClientStatusesInfo sub item. Otherwise returns the array of the first
        /// such sub item and ignores any later ones.
        /// </summary>
        public static Management.ClientStatus[] GetClientStatuses(Management.IStateItem stateItem)
        {
            var rootStateItem = stateItem as ComponentStateItem;
            if (rootStateItem == null)
                return null;

            var clientStatusesStateItem = rootStateItem.SubItems.FirstOrDefault(subItem => subItem is ClientStatusesInfo) as ClientStatusesInfo;
            if (clientStatusesStateItem == null)
                return new Management.ClientStatus[0];

            return clientStatusesStateItem.ClientStatuses;
        }
        #endregion

        #region interface methods Management.IStateItem
        public void ToStrings(IList<string> list, int level)
        {
            list.Add(Management.StateItem.GetPadding(level) + ResourceManagement.ResourceManager.GetString("ComponentState_ClientStatuses"));
            string padding = Management.StateItem.GetPadding(level + 1);
            // Each status is indented one level deeper than the header, so a header at level 1
            // puts its statuses at level 2.
            foreach (var x in this.ClientStatuses)
                list.Add(padding + x.ToShortString());
        }
        #endregion

        #region interface methods System.Object
        public override bool Equals(Object obj)
        {
            if (this == obj)
                return true;

            var rhs = obj as ClientStatusesInfo;
            if (rhs == null)
                return false;

            // Equality is positional: the lengths must match and each pair at the same index must
            // be equal, so the same statuses in another order compare unequal.
            if (this.ClientStatuses.Length != rhs.ClientStatuses.Length)
                return false;
            for (var i = 0; i < this.ClientStatuses.Length; i++)
            {
                if (!this.ClientStatuses[i].Equals(rhs.ClientStatuses[i]))
                    return false;
            }
            return true;
        }


        public override int GetHashCode()
        {
            return Utilities.Utilities.AggregateHashCodeFor(this.ClientStatuses);
        }
        #endregion
    }
}
