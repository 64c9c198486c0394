/*
 * Steps through a snapshot of ModuleItem objects copied into an ArrayList at construction,
 * starting before the first item as IEnumerator requires.
 */
using System.Collections;
using System.Collections.Generic;

namespace ModuleManagement
{
	public class ModuleEnumerator:IEnumerator
	{
		int position;
		ArrayList alModuleList;

		public ModuleEnumerator() 
		{ 
			position = -1;
			alModuleList = new ArrayList();
			alModuleList.Clear();
		}

		public ModuleEnumerator(ModuleManagement.ModuleItemsCollection items) 
		{ 
			position = -1;
			alModuleList = new ArrayList();
			alModuleList.Clear();
			foreach (ModuleItem item in items)
			{
				alModuleList.Add(item);
			}
		}

		#region IEnumerator Members

		public object Current
		{
			get
			{
				if (alModuleList.Count > 0)
					return alModuleList[position];

				return null;
			}
		}


		/// <summary>
		/// Advances only while a next item exists. Example: with three items it returns true three
		/// times, stopping at position 2, then returns false.
		/// </summary>
		public bool MoveNext()
		{
			if (position < alModuleList.Count - 1)
			{
				position++;
				return true;
			}
			else
				return false;
		}

		public void Reset()
		{
			position = -1;
		}
		#endregion
	}
}
