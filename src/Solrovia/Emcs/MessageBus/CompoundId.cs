/*
 * A two-part integer identifier that serializes over WCF and BinaryFormatter. It compares and
 * hashes by both parts, so equal pairs can key dictionaries. It prints as the parts joined by a
 * dot.
 */
using System;
using System.Runtime.Serialization;

namespace Solrovia.Emcs.MessageBus
{
    /// <summary>
    /// Identifier made of a high and a low part, compared by both.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://WcfCommon")]
    public class CompoundId
    {
        #region constructor
        public CompoundId(int high, int low)
        {
            this.High = high;
            this.Low = low;
        }
        #endregion

        #region properties
        [DataMember]
        public int High { get; private set; }

        [DataMember]
        public int Low { get; private set; }
        #endregion

        #region operators
        public static bool operator ==(CompoundId lhs, CompoundId rhs)
        {
            // The static object.Equals handles null operands before calling the override, so
            // comparing with null never throws.
            return Equals(lhs, rhs);
        }

        public static bool operator !=(CompoundId lhs, CompoundId rhs)
        {
            return !Equals(lhs, rhs);
        }
        #endregion

        #region interface methods System.Object
        public override bool Equals(object obj)
        {
            var rhs = obj as CompoundId;
            return !ReferenceEquals(rhs, null) && this.High == rhs.High && this.Low == rhs.Low;
        }

        public override int GetHashCode()
        {
            // An int hashes to its own value, so (1, 2) gives (17 × 31 + 1) × 31 + 2 = 16370.
            return Utilities.Utilities.AggregateHashCodeFor(new object[] { this.High, this.Low });
        }

        public override string ToString()
        {
            // (1, 10) prints "1.10" and (1, 1) prints "1.1", so the text is not a decimal number.
            return this.High + "." + this.Low;
        }
        #endregion
    }
}
