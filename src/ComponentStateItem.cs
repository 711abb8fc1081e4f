/*
 * Root of a component's state tree: a composite state item tagged with the address of the
 * component that produced it and the UTC time it was built. The Mode flags select how much state a
 * request asks for.
 */
using Solrovia.Emcs.MessageBus;
using Solrovia.Management;
using Solrovia.Server.Configuration;
using Solrovia.Utilities;
using System;
using System.Collections.Generic;

namespace Solrovia.ComponentState
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ComponentStateItem : CompositeStateItem
    {
        #region enums
        /// <summary>
        /// The flag values combine; for example, Standard | Extended = 3 and Standard | Link = 5.
        /// </summary>
        [Flags]
        public enum Mode
        {
            Standard = 1,
            Extended = 2,
            Link = 4
        }
        #endregion

        #region constructors
        /// <summary>
        /// Defaults to the address of the component running this code.
        /// </summary>
        public ComponentStateItem()
            : this(ComponentIdentification.Current.Address())
        {
        }

        public ComponentStateItem(BaseLogicalAddress componentAddress)
        {
            this.ComponentAddress = componentAddress;
            this.UtcCreationTime = DateTime.UtcNow;
        }
        #endregion

        #region overridden base methods
        public override void ToStrings(IList<string> list, int level)
        {
            // print the root
            list.Add(StateItem.GetPadding(level) + StateItem.NameAndValue("ComponentStateRoot", this.ComponentAddress));
            // print the composite sub items
            base.ToStrings(list, level + 1);
        }
        /// <summary>
        /// Requires the same address and base composite equality. UtcCreationTime is not compared
        /// here, so two snapshots taken at different times can still be equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (this == obj)
                return true;

            var rhs = obj as ComponentStateItem;
            if (rhs == null)
                return false;

            if (this.ComponentAddress != rhs.ComponentAddress)
                return false;
            if (!base.Equals(obj))
                return false;

            return true;
        }

        /// <summary>
        /// Hashes the sub items in their order and then the address; the creation time is left out.
        /// </summary>
        public override int GetHashCode()
        {
            var list = new List<Object>();
            foreach (var item in this.SubItems)
                list.Add(item);
            list.Add(this.ComponentAddress);

            return Utilities.Utilities.AggregateHashCodeFor(list);
        }
        #endregion

        #region properties
        [System.Runtime.Serialization.DataMember]
        public BaseLogicalAddress ComponentAddress { get; private set; }
        [System.Runtime.Serialization.DataMember]
        public DateTime UtcCreationTime { get; set; }
        #endregion
    }
}
