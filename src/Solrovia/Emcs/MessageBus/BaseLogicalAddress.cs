/*
 * Identifies a component or service by its Name alone: equality, both operators and the hash all
 * go through the name, so instances with the same name are interchangeable as dictionary keys.
 * Name is the one data member for WCF and binary serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Solrovia.Emcs.MessageBus
{
    /// <summary>
    /// Logical address of a component or service on the message bus, compared by its name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://WcfCommon")]
    public class BaseLogicalAddress
    {
        #region constructor
        public BaseLogicalAddress(string name)
        {
            this.Name = name;
        }
        #endregion

        #region properties
        [DataMember]
        public string Name { get; private set; }
        #endregion

        #region operators
        public static bool operator ==(BaseLogicalAddress lhs, BaseLogicalAddress rhs)
        {
            // The static object.Equals returns true for two nulls and false for one null, and
            // otherwise calls the override below.
            return Equals(lhs, rhs);
        }

        public static bool operator !=(BaseLogicalAddress lhs, BaseLogicalAddress rhs)
        {
            return !Equals(lhs, rhs);
        }
        #endregion

        #region interface methods System.Object
        public override bool Equals(object obj)
        {
            var rhs = obj as BaseLogicalAddress;
            // ReferenceEquals keeps this null check from recursing into the overloaded operator;
            // two null names count as equal.
            return !ReferenceEquals(rhs, null) && this.Name == rhs.Name;
        }

        public override int GetHashCode()
        {
            // A null name hashes to 0, in line with Equals treating two null names as equal.
            return this.Name == null ? 0 : this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }
        #endregion
    }
}
