using System;
using System.Collections.Generic;

namespace Garbera.Util
{
	/// <summary>
	/// A generic set wrapper around a hashtable; equality for the items contained in
	/// the set depends on the class' GetHashCode and equality operators.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class Set<T> : ICollection<T>
	{
		/// <summary>
		/// Only the keys matter, and values are always 0. Membership uses the default equality
		/// comparer, meaning GetHashCode and Equals, and a null item throws ArgumentNullException.
		/// </summary>
		Dictionary<T, int> m_hashtable = new Dictionary<T, int>();

		#region Constructors
		public Set()
		{

		}

		public Set(ICollection<T> items)
		{
			AddRange(items);
		}
		#endregion

		#region Set operators
		/// <summary>
		/// Gets a set containing all the items in this set, and the items
		/// in set2
		/// </summary>
		/// <param name="set2"></param>
		/// <returns></returns>
		public Set<T> Union(ICollection<T> set2)
		{
			// The result is built in a new dictionary, so later changes to either set do not
			// affect it.
			Set<T> ret = new Set<T>(m_hashtable.Keys);
			ret.AddRange(set2);
			return ret;
		}

		/// <summary>
		/// Determines the intersection elements of the two sets: the items that are in both sets.
		/// A new set is returned containing the items that are in both sets
		/// </summary>
		/// <param name="set2"></param>
		/// <returns></returns>
		public Set<T> Intersect(ICollection<T> set2)
		{
			Set<T> ret = new Set<T>();
			foreach (T item in m_hashtable.Keys)
			{
				// The cost per item depends on set2.Contains. Passing a List makes this quadratic,
				// while passing a Set keeps it linear.
				if (set2.Contains(item))
				{
					ret.Add(item);
				}
			}

			return ret;
		}

		/// <summary>
		/// Determines the complement elements of the two sets: the items that are in this
		/// set, but not in set2
		/// </summary>
		/// <param name="set2"></param>
		/// <returns></returns>
		public Set<T> Complement(ICollection<T> set2)
		{
			Set<T> ret = new Set<T>();
			foreach (T item in m_hashtable.Keys)
			{
				if (!set2.Contains(item))
				{
					ret.Add(item);
				}
			}

			return ret;
		}
		#endregion

		#region ICollection implementation
		/// <summary>
		/// Adds a collection of elements to this set.
		/// Duplicates (by GetHashCode() comparison) are discarded
		/// </summary>
		/// <param name="items"></param>
		public void AddRange(ICollection<T> items)
		{
			// Items that repeat within the input or are already present are skipped silently,
			// instead of throwing as Dictionary.Add would.
			foreach (T item in items)
			{
				if (!m_hashtable.ContainsKey(item))
				{
					m_hashtable.Add(item, 0);
				}
			}
		}

		/// <summary>
		/// Adds an item to this set. Duplicates are not allowed
		/// based on the GetHashCode() function of the set
		/// </summary>
		/// <param name="item"></param>
		public void Add(T item)
		{
			if (!m_hashtable.ContainsKey(item))
			{
				m_hashtable.Add(item, 0);
			}
		}

		/// <summary>
		/// Clears this set
		/// </summary>
		public void Clear()
		{
			m_hashtable.Clear();
		}

		/// <summary>
		/// Determines whether the given item is in this set. Equality is
		/// based on the GetHashCode() function of the items
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Contains(T item)
		{
			return m_hashtable.ContainsKey(item);
		}

		/// <summary>
		/// Copies the items in this set into an array.
		/// Note: you must still allocate the size of the array
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			// There is no bounds check. The array needs Count free slots from arrayIndex, or
			// IndexOutOfRangeException is thrown after a partial copy.
			foreach (T item in m_hashtable.Keys)
			{
				array[arrayIndex] = item;
				arrayIndex++;
			}
		}

		/// <summary>
		/// Gets the number of elements contained in this set
		/// </summary>
		public int Count
		{
			get { return m_hashtable.Keys.Count; }
		}

		/// <summary>
		/// Returns false
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Removes an item from this set(based on the GetHashCode implementation of the item)
		/// </summary>
		/// <param name="item">The Key of the element to remove.</param>
		/// <returns>
		/// True if the element was successfully removed; otherwise, false.
		/// 
		/// </returns>
		public bool Remove(T item)
		{
			return m_hashtable.Remove(item);
		}
		#endregion

		#region IEnumerable Members

		public IEnumerator<T> GetEnumerator()
		{
			// Enumeration order is unspecified, and modifying the set while enumerating throws
			// InvalidOperationException.
			return m_hashtable.Keys.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_hashtable.Keys.GetEnumerator();
		}

		#endregion
	}
}
