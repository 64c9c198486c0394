using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ModuleManagement
{
	/// <summary>
	/// Locates modules in the file system
	/// </summary>
	public class ModuleLocator
	{
		/// <summary>
		/// Holds only the items that passed the filters during the last refresh.
		/// </summary>
		private ModuleItemsCollection	ModuleItems;
		private ArrayList				m_alFilters;
		private FileInfo[]				m_aFileInfo;
		private string					m_szModuleDirectory;

	    /// <summary>
		/// Constructor
		/// </summary>
		public ModuleLocator()
		{
			ModuleItems = new ModuleItemsCollection();
			m_alFilters = new ArrayList();
			m_szModuleDirectory = string.Empty;
		}

		/// <summary>
		/// ModuleDirectory by default will be the excutale directory, and modules should be in 
		/// the root directory
		/// </summary>
		public string ModuleDirectory
		{
			get
			{
				// Filled on first read from the executable folder plus a trailing backslash; an
				// explicit value is used as given, so it must end in a separator.
				if (m_szModuleDirectory.Length == 0)
				{
					string szPath = this.ExecutablePath;

					m_szModuleDirectory = szPath + Path.DirectorySeparatorChar;
				}
	
				return m_szModuleDirectory;
			}		
			set{m_szModuleDirectory = value;}
		}
	    
		/// <summary>
		/// Returns a ModuleItemCollection object
		/// </summary>
		public ModuleItemsCollection Modules
		{
			get { return ModuleItems; }
		}

		public string NewUniqueID()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Strips everything from the last backslash on. Example: C:\App\run.exe gives C:\App; with
		/// no backslash the result is .\
		/// </summary>
		public string ExecutablePath
		{
			get
			{
				char delimiter = Path.DirectorySeparatorChar;

				string szExecutablePath = 
					System.Windows.Forms.Application.ExecutablePath.ToString();

				int nLastPos = -1;
				
				for (int x = 0; x < szExecutablePath.Length;x++)
				{
					string szTemp = szExecutablePath[x].ToString();
					if (delimiter == szTemp[0])
						nLastPos = x;
				}

				if (nLastPos >= 0)
				{
					int nRemove = szExecutablePath.Length - nLastPos;
					szExecutablePath = szExecutablePath.Remove(nLastPos,nRemove);
				}
				else
				{
					szExecutablePath = "." + Path.DirectorySeparatorChar;
				}
			
				return szExecutablePath;
			}
		}

		/// <summary>
		/// Refresh the in-memory data and reload all file information
		/// </summary>
		/// <returns></returns>
		public bool RefreshData()
		{
			// The list is rebuilt on each refresh, so filters added since the last one take
			// effect.
			ModuleItems.Clear();
			m_aFileInfo = null;

			// Make sure we have module dll to look through
			if (m_aFileInfo == null)
			{
				DirectoryInfo directory = new DirectoryInfo(ModuleDirectory);
				if (directory.Exists)
				{
					m_aFileInfo = Array.FindAll(directory.GetFiles(), f => f.Name.StartsWith("PELMEMEX.", StringComparison.OrdinalIgnoreCase) && f.Extension.Equals(".DLL", StringComparison.OrdinalIgnoreCase));
				}
				else
				{
					// A missing folder gives false and an empty module list.
					return false;
				}
			}

			if (m_aFileInfo != null)
			{
				foreach(FileInfo fileinfo in m_aFileInfo)
				{
					// Load them into reflection to get the list of modules
					string szFile = ModuleDirectory + fileinfo.Name;
					AnalyzeAssembly(szFile);
				}
			}

			return true;
		}

		/// <summary>
		/// Returns an IEnumerator interface for traversing items
		/// </summary>
		/// <returns>IEnumerator object</returns>
		public virtual IEnumerator GetEnumerator()
		{
			// Every enumeration rescans the assemblies, so repeated loops repeat the reflection
			// work.
			RefreshData();
			return new ModuleEnumerator(this.ModuleItems);
		}

		public void ClearFilters()
		{
			m_alFilters.Clear();
		}

		/// <summary>
		/// Filters combine with AND; all must match for a module to be kept.
		/// </summary>
		public void AddFilter(ModuleFilterType filterType, object filterValue)
		{
			ModuleLocatorFilter moduleFilter = new ModuleLocatorFilter();
			moduleFilter.Type = filterType;
			moduleFilter.Value = filterValue;
			m_alFilters.Add(moduleFilter);
		}

		public int ModuleCount
		{
			get{return Modules.Count;}
		}

		/// <summary>
		/// Return true if the module's attributes match this filter object
		/// </summary>
		/// <param name="moduleItem">Type of module filter</param>
		/// <returns>Bool whether moduleItem matches filter</returns>
		private	bool MatchesFilter(ModuleItem moduleItem)
		{
			bool bMatches = true;

			// No filters means every module is kept.
			if (m_alFilters.Count == 0)
				return true;

			IEnumerator  enumerator = m_alFilters.GetEnumerator();
			while (enumerator.MoveNext())
			{
				ModuleLocatorFilter filter = (ModuleLocatorFilter)enumerator.Current;
				
				ModuleFilterType type = filter.Type;
			
				switch (type)
				{
					case ModuleFilterType.Product:
						if (0 !=
							string.Compare((string)filter.Value,moduleItem.Product,true,System.Threading.Thread.CurrentThread.CurrentCulture))
							bMatches = false;
						break;
					case ModuleFilterType.ModuleType:
						// The filter value must be of the type each case casts to, otherwise the
						// cast throws.
						ModuleType moduleType = (ModuleType)filter.Value;
						if (moduleItem.ModuleType != moduleType)
							bMatches = false;
						break;
					case ModuleFilterType.Name:
						if (0 !=
							string.Compare((string)filter.Value,moduleItem.Name,true,System.Threading.Thread.CurrentThread.CurrentCulture))
							bMatches = false;
						break;
					// Keeps only modules whose Container flag equals the value given.
					// Example: a value of true keeps containers.
					case ModuleFilterType.Container:
						bool bValue = (bool)filter.Value;
						if (moduleItem.Container != bValue)
							bMatches = false;
						break;
					case ModuleFilterType.ID:
						if (0 !=
							string.Compare((string)filter.Value,moduleItem.ID,true,System.Threading.Thread.CurrentThread.CurrentCulture))
							bMatches = false;
						break;
					// Passes when any entry in Children matches the ID, ignoring case.
					case ModuleFilterType.Children:
						string szChildID = (string)filter.Value;
						bool bMatch = false;
						foreach(string szID in moduleItem.Children)
						{
							if (0 == string.Compare(szChildID,szID,true,System.Threading.Thread.CurrentThread.CurrentCulture))
								bMatch = true;
						}
						if (!bMatch)
							bMatches = false;
						break;
					case ModuleFilterType.Association:
						if (0 !=
							string.Compare((string)filter.Value,moduleItem.AssociationID,true,System.Threading.Thread.CurrentThread.CurrentCulture))
							bMatches = false;
						break;
				}

				// Stops at the first failed filter.
				if (bMatches == false)
					return bMatches;
			}

			return bMatches;
		}

		/// <summary>
		/// Loads up an assembly and queries using reflection to determine if it 
		/// has any ModuleAttributes
		/// 
		/// If it contains them, create a ModuleItem object to track
		/// the information
		/// </summary>
		/// <param name="szAssembly">full path to the assembly</param>
		private void AnalyzeAssembly(string szAssembly)
		{
			Assembly assembly = null;

			try
			{
				assembly = Assembly.LoadFrom(szAssembly);
				
				if (assembly != null)
				{
					// GetTypes throws if any type in the assembly cannot load, so that whole
					// assembly is skipped.
					foreach (Type type in assembly.GetTypes())
					{
						MemberInfo member = type;
						if (member != null)
						{
							object[] attributes = member.GetCustomAttributes(typeof(ModuleIdentityAttribute), false);
							if (attributes.GetLength(0) > 0)
							{
								// Only the first identity is used.
								ModuleIdentityAttribute moduleIdentity = (ModuleIdentityAttribute)attributes[0];
								StringCollection scChildren = new StringCollection();

								attributes = member.GetCustomAttributes(typeof(ModuleParentAttribute), false);
								if (attributes.GetLength(0) > 0)
								{
									foreach (ModuleParentAttribute moduleChild in attributes)
									{
										// Parent IDs from ModuleParentAttribute are stored as the
										// item's Children, which the Children filter searches.
										scChildren.Add(moduleChild.Parent);
									}
								}

								bool bContainer = false;
								attributes = member.GetCustomAttributes(typeof(ModuleContainerAttribute), false);
								if ((attributes.GetLength(0) > 0) && ((ModuleContainerAttribute)attributes[0] != null))
								{
									bContainer = true;
								}

								string szAssociationID = string.Empty;
								attributes = member.GetCustomAttributes(typeof(ModuleAssociationAttribute), false);
								if (attributes.GetLength(0) > 0)
								{
									ModuleAssociationAttribute moduleAssociation = (ModuleAssociationAttribute)attributes[0];
									if (moduleAssociation != null)
									{
										szAssociationID = moduleAssociation.ID;
									}
								}
							
								ModuleItem moduleItem = new ModuleItem(moduleIdentity, 
									scChildren, 
									bContainer,
									szAssociationID);

								moduleItem.DllName = szAssembly;
								moduleItem.ClassType = type.ToString();
							
								// Filters are applied while scanning, so items that fail never
								// enter the collection.
								if (MatchesFilter(moduleItem))
								{
									ModuleItems.Add(moduleItem);
								}

							}
						} // if (null != member)
					} // foreach (Type type in assembly.GetTypes())
				}
			} // try
			catch (Exception ex)
			{
				Console.WriteLine("Can't load {0}.  {1}",szAssembly, ex.Message);
			}
		}
	}

	public class ModuleLocatorFilter
	{
		private ModuleFilterType	m_ModuleFilterType;
		private object				m_Value;

		public ModuleLocatorFilter()
		{
			// Defaults to a Name filter with a null value.
			m_ModuleFilterType = ModuleFilterType.Name;
		}

		public ModuleLocatorFilter(ModuleFilterType moduleFilterType, object value)
		{
			m_ModuleFilterType = moduleFilterType;
			m_Value = value;
		}

		public object Value
		{
			get{return m_Value;}
			set{m_Value = value;}
		}
	
		public ModuleFilterType Type
		{
			get{return m_ModuleFilterType;}
			set{m_ModuleFilterType = value;}
		}
	}
}
