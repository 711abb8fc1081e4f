/*
 * Pairs a client's address with a status string. It compares and hashes by both, with the client
 * compared by name through BaseLogicalAddress.
 */
using System;
using System.Runtime.Serialization;
using Solrovia.Emcs.MessageBus;

namespace Solrovia.Management
{
    /// <summary>
    /// The status a client of a component is in, compared by client and status.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClientStatus
    {
        #region constructor
        public ClientStatus(BaseLogicalAddress client, string status)
        {
            this.Client = client;
            this.Status = status;
        }
        #endregion

        #region properties
        [DataMember]
        public BaseLogicalAddress Client { get; private set; }

        [DataMember]
        public string Status { get; private set; }
        #endregion

        #region public methods
        public string ToShortString()
        {
            // A null client concatenates as empty text, giving "=status".
            return this.Client + "=" + this.Status;
        }
        #endregion

        #region interface methods System.Object
        public override bool Equals(object obj)
        {
            var rhs = obj as ClientStatus;
            // ClientStatus defines no == of its own, so rhs != null is a reference check. Client
            // uses BaseLogicalAddress's operator, which compares by name.
            return rhs != null && this.Client == rhs.Client && this.Status == rhs.Status;
        }

        public override int GetHashCode()
        {
            // The client's hash is its name's hash, so statuses that are equal by name and status
            // hash alike.
            return Utilities.Utilities.AggregateHashCodeFor(new object[] { this.Client, this.Status });
        }
        #endregion
    }
}
