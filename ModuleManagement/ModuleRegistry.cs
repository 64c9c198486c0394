/*
 * Finds modules on disk and selects one by filters. RefreshData lists the files in ModuleDirectory
 * that have the fixed name prefix and a .dll extension, loads each with reflection, and records a
 * ModuleItem for every type marked with ModuleIdentityAttribute, together with its parent,
 * container and association attributes. Callers then add filters and ask GetTargetModuleItem for
 * the first module that satisfies all of them. GetEnumerator rescans the disk on every call, while
 * Modules, ModuleCount and GetTargetModuleItem only read the list left by the last refresh, so a
 * refresh has to run before they return anything. Filters stay until ClearFilters is called.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ModuleManagement
{
	public class ModuleRegistry
	{
		// Private Ivars
		private	ModuleItemsCollection ModuleItems;
		/// <summary>
		/// ModuleLocatorFilter entries, all of which a module must satisfy in MatchesFilter.
		/// </summary>
		private ArrayList m_alFilters;
		/// <summary>
		/// Files found by the last refresh, reset on every call.
		/// </summary>
		private FileInfo[] m_aFileInfo;
		private string m_szModuleDirectory;

		public ModuleRegistry()
		{
			ModuleItems = new ModuleItemsCollection();
			m_alFilters = new ArrayList();
			m_szModuleDirectory = string.Empty;
		}

		/// <summary>
		/// An empty value stands for the executable's directory plus a trailing separator, worked
		/// out on first read and then cached. File names are appended to this string directly, so a
		/// value set here needs its own trailing separator.
		/// </summary>
		public string ModuleDirectory
		{
			get
			{
				if (m_szModuleDirectory.Length == 0)
				{
					string szPath = ExecutablePath;
					m_szModuleDirectory = szPath + Path.DirectorySeparatorChar;
				}
				return m_szModuleDirectory;
			}
			set
			{
				m_szModuleDirectory = value;
			}
		}

		public ModuleItemsCollection Modules
		{
			get { return ModuleItems; }
		}

		// Generate a new, unique (guaranteed) ID for the module.
		public string NewUniqueID()
		{
			return System.Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Scans every character to find the last separator, then removes from there to the end.
		/// For C:\App\prog.exe the last separator is at index 6 and the length is 15, so Remove(6,
		/// 9) leaves C:\App with no trailing separator. With no separator the result is the current
		/// directory marker, which already ends in one.
		/// </summary>
		public string ExecutablePath
		{
			get
			{
				// Strip the file name from the full path and return the directory.
				string szSlash = Path.DirectorySeparatorChar.ToString();
				string szPath = Application.ExecutablePath.ToString();
				int path_length, index, last_index;

				path_length = szPath.Length;
				index = -1;
				for (int i = 0; i < szPath.Length; i++)
				{
					string szChar = szPath[i].ToString();

					if (szSlash == szChar)
					{
						index = i;
					}
				}
				last_index = path_length - index;

				// If no directory is present, return ".\", else, strip the filename.
				if (index >= 0)
				{
					szPath = szPath.Remove(index, last_index);
				}
				else
				{
					szPath = "." + Path.DirectorySeparatorChar;
				}

				return szPath;
			}
		}
		/// <summary>
		/// Rebuilds the module list. The file list is read from disk again on each call, so a
		/// later change of ModuleDirectory or new files on disk are seen.
		/// </summary>
		public bool RefreshData()
		{
			ModuleItems.Clear();
			m_aFileInfo = null;

			if (m_aFileInfo == null)
			{
				// Service has not been initialized. Do it now
				DirectoryInfo info = new DirectoryInfo(ModuleDirectory);
				// A missing directory returns false after the list was already cleared, leaving no
				// modules.
				if (info.Exists)
				{
					// Prefix and extension are compared without regard to case, so any casing of
					// either is accepted.
					m_aFileInfo = Array.FindAll(info.GetFiles(), f => f.Name.StartsWith("PELMEMEX.", StringComparison.OrdinalIgnoreCase) && f.Extension.Equals(".DLL", StringComparison.OrdinalIgnoreCase));
				}
				else
				{
					// fail...
					return false;
				}
			}

			if (m_aFileInfo != null)
			{
				// Analyze the assemblies...
				foreach (FileInfo file in m_aFileInfo)
				{
					// Open the assembly...
					string szAssembly = ModuleDirectory + file.Name;
					// Load failures are caught inside AnalyzeAssembly, so one bad file does not
					// stop the loop.
					AnalyzeAssembly(szAssembly);
				}
			}

			return true;
		}

		public virtual IEnumerator GetEnumerator()
		{
			RefreshData();
			return new ModuleEnumerator(ModuleItems);
		}

		public void ClearFilters()
		{
			m_alFilters.Clear();
		}

		public void AddFilter(ModuleFilterType filterType, Object filterValue)
		{
			ModuleLocatorFilter filter = new ModuleLocatorFilter();
			filter.Type = filterType;
			filter.Value = filterValue;
			m_alFilters.Add(filter);
		}

		public int ModuleCount
		{
			get
			{
				return Modules.Count;
			}
		}

		/// <summary>
		/// Walks modules in the order they were added and returns the first that passes every
		/// filter, or null when none does or the list is empty; with no filters the first module is
		/// returned.
		/// </summary>
		public ModuleItem GetTargetModuleItem()
		{
			ModuleItem targetModuleItem = null;

			if (ModuleItems.Count > 0)
			{
				foreach (ModuleItem moduleItem in this.ModuleItems)
				{
					bool isMatch = this.MatchesFilter(moduleItem);
					if (isMatch)
					{
						targetModuleItem = moduleItem;
						break;
					}
				}
			}

			return targetModuleItem;
		}

		/// <summary>
		/// Returns false at the first filter that rejects the module, so all filters must pass.
		/// String comparisons ignore case under the current thread culture. Each filter value must
		/// have the type its case casts to (string, ModuleType or bool), or the cast throws.
		/// </summary>
		private bool MatchesFilter(ModuleItem moduleItem)
		{
			bool isMatch = true;

			if (m_alFilters.Count == 0)
			{
				return true;
			}

			IEnumerator enumerator = m_alFilters.GetEnumerator();
			while (enumerator.MoveNext())
			{
                            ModuleLocatorFilter filter = (ModuleLocatorFilter) enumerator.Current;

				switch (filter.Type)
				{
					case ModuleFilterType.Product:
						if (0 != String.Compare((string) filter.Value, moduleItem.Product, true, System.Threading.Thread.CurrentThread.CurrentCulture))
						{
							isMatch = false;
						}
						break;

					case ModuleFilterType.ModuleType:
						ModuleType moduleType = (ModuleType) filter.Value;
						if (moduleItem.ModuleType != moduleType)
						{
							isMatch = false;
						}
						break;

										 case ModuleFilterType.Name:
										if (0 != String.Compare((string)filter.Value, moduleItem.Name, true, System.Threading.Thread.CurrentThread.CurrentCulture))
										{
											isMatch = false;
										}
										break;

					case ModuleFilterType.Container:
						// A module is rejected when its Container flag differs from the filter value,
						// so a filter value of true keeps only container modules.
						bool isContainer = (bool) filter.Value;
						if (moduleItem.Container != isContainer)
						{
							isMatch = false;
						}
						break;

					case ModuleFilterType.ID:
						if (0 != String.Compare((string) filter.Value, moduleItem.ID, true, System.Threading.Thread.CurrentThread.CurrentCulture))
						{
							isMatch = false;
						}
						break;

					// Passes when any entry of Children equals the filter value, ignoring case.
					case ModuleFilterType.Children:
						string szChildID = (string) filter.Value;
						bool matched = false;
						foreach (string szModuleID in moduleItem.Children)
						{
							if (0 == String.Compare(szChildID, szModuleID, true, System.Threading.Thread.CurrentThread.CurrentCulture))
							{
								matched = true;
							}
						}
						if (matched == false)
						{
							isMatch = false;
						}
						break;

					case ModuleFilterType.Association:
						if (0 != String.Compare((string) filter.Value, moduleItem.AssociationID, true, System.Threading.Thread.CurrentThread.CurrentCulture))
						{
							isMatch = false;
						}
						break;
				}

				if (isMatch == false)
				{
					return isMatch;
				}
			}

			return isMatch;
		}

		/// <summary>
		/// Adds one ModuleItem for each type with ModuleIdentityAttribute, using the first identity
		/// attribute found and gathering every parent attribute. Attributes are looked up with
		/// inherit set to false, so ones declared only on a base class are ignored.
		/// </summary>
		private void AnalyzeAssembly(string szAssembly)
		{
			Assembly tempAssembly = null;

			try
			{
				tempAssembly = Assembly.LoadFrom(szAssembly);
				if (tempAssembly != null)
				{
					// Get the types contained in the assembly
					Type[] assemblyTypes = tempAssembly.GetTypes();

					// Now iterate through the types looking for ones w/ the ModuleItem attribute
					foreach (Type type in assemblyTypes)
					{
						MemberInfo moduleType = type;
						if (moduleType != null)
						{
							Object[] attributes;
							ModuleIdentityAttribute identAttribute;

							attributes = moduleType.GetCustomAttributes(typeof (ModuleIdentityAttribute), false);
							if (attributes.GetLength(0) > 0)
							{
								identAttribute = (ModuleIdentityAttribute) attributes[0];
								StringCollection parentModules = new StringCollection();
								attributes = moduleType.GetCustomAttributes(typeof (ModuleParentAttribute), false);
								if (attributes.GetLength(0) > 0)
								{
									foreach (ModuleParentAttribute parentAttribute in attributes)
									{
										parentModules.Add(parentAttribute.Parent);
									}
								}

								// Set the container param to match attribute coding.
								bool isContainerModule = false;
								attributes = moduleType.GetCustomAttributes(typeof (ModuleContainerAttribute), false);
								// The container attribute only has to be present to set the flag.
								if (attributes.GetLength(0) > 0 && (ModuleContainerAttribute) attributes[0] != null)
								{
									isContainerModule = true;
								}

								// The association ID stays empty when the attribute is absent.
								string szAssociationID = string.Empty;
								attributes = moduleType.GetCustomAttributes(typeof (ModuleAssociationAttribute), false);
								if (attributes.GetLength(0) > 0)
								{
									ModuleAssociationAttribute associationAttribute = (ModuleAssociationAttribute) attributes[0];
									if (associationAttribute != null)
									{
										szAssociationID = associationAttribute.ID;
									}
								}

								ModuleItem moduleItem = new ModuleItem(identAttribute, parentModules, isContainerModule,
									szAssociationID);
								moduleItem.DllName = szAssembly;
								moduleItem.ClassType = type.ToString();
								ModuleItems.Add(moduleItem);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any exception, such as a failed load or a type that cannot be loaded, ends
				// analysis of this assembly; items already added stay in the list, and the error
				// only goes to the console.
				Console.WriteLine("Can't load {0}.  {1}", szAssembly, e.Message);
			}
		}

    }
}
