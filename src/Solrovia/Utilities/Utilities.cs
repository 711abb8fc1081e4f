using System.Collections.Generic;

namespace Solrovia.Utilities
{
    public static class Utilities
    {
        /// <summary>
        /// Combines the hash codes of the objects in order; a null counts as 0 and a nested
        /// collection is hashed by its elements, so collections equal by value hash alike.
        /// </summary>
        public static int AggregateHashCodeFor(IEnumerable<object> objects)
        {
            unchecked
            {
                int hash = 17;
                foreach (var obj in objects)
                {
                    var collection = obj as IEnumerable<object>;
                    hash = hash * 31 + (collection != null ? AggregateHashCodeFor(collection) : obj == null ? 0 : obj.GetHashCode());
                }
                return hash;
            }
        }
    }
}
