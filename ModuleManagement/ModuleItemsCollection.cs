/*
 * Gives CollectionBase a typed surface for ModuleItem, passing each call on to its inner list.
 * Contains, IndexOf and Remove find items through ModuleItem.Equals, so they match by name
 * ignoring case rather than by reference.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ModuleManagement
{
	public class ModuleItemsCollection:CollectionBase
	{
		public ModuleItemsCollection()
		{

		}

		public int Add(ModuleItem moduleItem)
		{
			return List.Add(moduleItem);
		}

		public void Insert(int index, ModuleItem moduleItem) 
		{ 
			List.Insert(index, moduleItem); 
		}

		public void Remove(ModuleItem moduleItem) 
		{ 
			List.Remove(moduleItem); 
		}

		public bool Contains(ModuleItem moduleItem) 
		{ 
			return List.Contains(moduleItem);
		}

		public int IndexOf(ModuleItem moduleItem) 
		{ 
			return List.IndexOf(moduleItem);
		}

		public void CopyTo(ModuleItem[] array, int index) 
		{ 
			List.CopyTo(array, index); 
		}

		/// <summary>
		/// The getter casts the stored object back to ModuleItem.
		/// </summary>
		public ModuleItem this[int index] 
		{ 
			get 
			{ 
				return (ModuleItem)List[index]; 
			}
			
			set 
			{ 
				List[index] = value;} 
		}  
	}

}
