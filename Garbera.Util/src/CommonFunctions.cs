using System.Collections.Generic;
using System.Collections;

namespace Garbera.Util
{
	public class CommonFunctions
	{
		/// <summary>
		/// Determines if a collection is empty - true if the collection
		/// is null or has no records
		/// </summary>
		/// <param name="col"></param>
		/// <returns></returns>
		public static bool IsCollectionEmpty(ICollection col)
		{
			// A null collection counts as empty, so callers need no separate null check.
			if (col == null || col.Count == 0)
			{
				return true;
			}

			return false;
		}
	}
}
