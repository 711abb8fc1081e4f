using System.Collections.Generic;

namespace Solrovia.Management
{
    /// <summary>
    /// A node of a component's state tree that renders itself as text lines.
    /// </summary>
    public interface IStateItem
    {
        /// <summary>
        /// Adds the lines describing this item to the list, indented for the given level.
        /// </summary>
        void ToStrings(IList<string> list, int level);
    }
}
