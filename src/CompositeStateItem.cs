/*
 * Groups state items into an ordered list and renders, compares and hashes them item by item, and
 * adds a typed lookup that pulls one sub item out of a composite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Solrovia.Management;
using Solrovia.Utilities;

namespace Solrovia.ComponentState
{
	[Serializable]
	[DataContract]
	public class CompositeStateItem : IStateItem
	{
		public CompositeStateItem()
		{
			SubItems = new List<IStateItem>();
		}

		/// <summary>
		/// Sub items render at the caller's level rather than one deeper, so the composite adds no
		/// heading line of its own.
		/// </summary>
		public virtual void ToStrings(IList<String> list, int level)
		{
			foreach (IStateItem subItem in SubItems)
				subItem.ToStrings(list, level);
		}

		[DataMember]
		public IList<IStateItem> SubItems { get; private set; }

		/// <summary>
		/// Order matters, so two composites that hold the same items in a different order are
		/// unequal; a subclass instance also passes the type test.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			CompositeStateItem other = obj as CompositeStateItem;
			if (other == null)
				return false;
			if (SubItems.Count != other.SubItems.Count)
				return false;
			for (int index = 0; index < SubItems.Count; index++)
			{
				if (!SubItems[index].Equals(other.SubItems[index]))
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			return Utilities.Utilities.AggregateHashCodeFor(SubItems);
		}
	}

	public static class CompositeStateItemExtensions
	{
		/// <summary>
		/// Pull out the first (could be empty) filtered sub state item from a composite state item.
		/// </summary>
		public static T FindSubItem<T>(this IStateItem stateItem, Func<T, bool> filter = null)
			where T : class
		{
			// Any input that is not a composite yields null, as does a composite that has no sub
			// item of type T or none that passes the filter.
			CompositeStateItem compositeStateItem = stateItem as CompositeStateItem;
			if (compositeStateItem != null)
			{
				// Sub items are first selected by runtime type, and only then is the optional
				// filter applied; the first match in list order wins.
				List<T> list = compositeStateItem.SubItems.Where(si => si is T).Cast<T>().ToList();
				if (!list.Any())
					return null;
				if (filter == null)
					return list.First();
				List<T> filteredList = list.Where(filter).ToList();
				if (filteredList.Any())
					return filteredList.First();
				return null;
			}
			return null;
		}
	}
}
