/*
 * Holds arbitrary key/value pairs in one Hashtable: EftAdd throws on a duplicate key, while EftGet
 * returns null for a missing key.
 */
using System;
using System.Collections;

namespace Node.DEAdapter.Manageable
{
	[Serializable]
	public class ClsBaseContext
	{
		private Hashtable eftHash;
		public ClsBaseContext()
		{
			eftHash = new Hashtable();
		}
		
		public void EftAdd(object aKey, object aValue)
		{
			eftHash.Add(aKey,aValue);
		}

		public object EftGet(object aKey)
		{
			return eftHash[aKey];
		}
		
		public bool EftContainsKey(object aKey)
		{
			return eftHash.Contains(aKey);
		}

		public void EftRemove(object aKey)
		{
			eftHash.Remove(aKey);
		}
		public void EftClear()
		{
			eftHash.Clear();
		}
		public ICollection Keys
		{
			get{
				// This is the table's live key collection, so it reflects later adds and removes.
				return eftHash.Keys;
			}
		}
	}
}
