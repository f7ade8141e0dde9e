// A plain stand-in for UnityScript.Lang's Array from Unity's UnityScript runtime, not Unity: a
// growing list of objects with only the members that src/ calls.
using System.Collections.Generic;

namespace UnityScript.Lang
{
	public class Array
	{
		private List<object> items = new List<object>();
		
		public int length
		{
			get { return items.Count; }
		}
		
		/// <summary>
		/// Setting an index past the end grows the array, filling the gap with null.
		/// </summary>
		public object this[int index]
		{
			get { return items[index]; }
			set
			{
				while (items.Count <= index)
				{
					items.Add(null);
				}
				items[index] = value;
			}
		}
		
		public void Add(object value)
		{
			items.Add(value);
		}
		
		public void push(object value)
		{
			Add(value);
		}
		
		public void Push(object value)
		{
			Add(value);
		}
		
		/// <summary>
		/// Removes and returns the last element.
		/// </summary>
		public object Pop()
		{
			object last = items[items.Count - 1];
			items.RemoveAt(items.Count - 1);
			return last;
		}
		
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}
	}
}
