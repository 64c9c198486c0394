/*
 * Describes one discovered module. Most of its identity properties read and write the
 * ModuleIdentityAttribute passed in, while the DLL path, class type name, container flag, parent
 * IDs and association ID are stored on the item itself. Equality and ordering both compare Name
 * without regard to case.
 */
using System;
using System.Collections.Specialized ;
 
namespace ModuleManagement
{
    public class ModuleItem:IComparable
    {
        private ModuleIdentityAttribute m_ModuleIdentity;
		private bool m_bContainer;
		/// <summary>
		/// Replaced by the collection passed to the four-argument constructor; ModuleLocator fills
		/// it from ModuleParentAttribute values.
		/// </summary>
		private StringCollection m_scChildren = new StringCollection();
		private string m_szClassType;
		private string m_szAssociationID;
		private string m_szDllName = "";

		public ModuleItem() 
		{ 
			m_szAssociationID = string.Empty;
		}

		public ModuleItem(ModuleIdentityAttribute ModuleIdentity, StringCollection scChildren, bool bContainer, string szAssociationID)
		{
			m_ModuleIdentity = ModuleIdentity;
			m_scChildren = scChildren;
			m_bContainer = bContainer;
			m_szAssociationID = szAssociationID;
		}

		public string ClassType
		{
			get{return m_szClassType;}
			set{m_szClassType = value;}
		}

		public string	DllName
		{
			get { return m_szDllName; }
			set { m_szDllName = value; }
		}
  
		public string	ID
		{
			get { return m_ModuleIdentity.ID; }
			set { m_ModuleIdentity.ID = value; }
		}

		public string Name
		{
			get
			{
				return m_ModuleIdentity.Name;
			}

			set 
			{
				m_ModuleIdentity.Name = value;
			}
		}
  
		public ModuleType ModuleType
		{        
			get { return m_ModuleIdentity.ModuleType; }
			set { m_ModuleIdentity.ModuleType = value; }
		}
  
		public string Product
		{
			get { return m_ModuleIdentity.Product; }
			set { m_ModuleIdentity.Product = value; }
		}
  
		public bool Container 
		{ 
			set { m_bContainer = value; }
			get { return m_bContainer; }
		}

		public StringCollection Children
		{
			get { return m_scChildren; }
		}

		public string AssociationID
		{
			get{return m_szAssociationID;}
			set{m_szAssociationID = value;}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		/// <summary>
		/// Items named "Grid" and "GRID" count as equal here, and collection lookups such as
		/// Contains and IndexOf rely on this.
		/// </summary>
		public override bool Equals(object obj)
		{
			string m_szNameCompareTo = ((ModuleItem)obj).Name;

			if (string.Compare(Name,m_szNameCompareTo,true) ==	0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Sorting ModuleItem objects orders them by Name, ignoring case.
		/// </summary>
		public int CompareTo(object obj) 
		{
			string szNameCompareTo = ((ModuleItem)obj).Name;
			return string.Compare(Name,szNameCompareTo,true);
		}
	}
}
