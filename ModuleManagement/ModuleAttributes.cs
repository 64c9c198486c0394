/*
 * Declares the attributes that mark a class or interface as a module. ModuleLocator reads them by
 * reflection: it takes identity from ModuleIdentityAttribute, sets the container flag when
 * ModuleContainerAttribute is present, and takes the association ID from
 * ModuleAssociationAttribute.
 */
using System;

namespace ModuleManagement {
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
	public sealed class ModuleIdentityAttribute : Attribute
	{
		private	string m_szID;
		private	string m_szName;
		private	string m_szDescription;
		private	ModuleType m_eModuleType;
		private	string m_szProduct;

		/// <summary>
		/// Leaves every string empty and the type None, so an attribute built this way carries no
		/// identity until its properties are set.
		/// </summary>
		public ModuleIdentityAttribute()
		{
			m_szID = string.Empty;
			m_szName = string.Empty;
			m_szDescription = string.Empty;
			m_szProduct = string.Empty;
			m_eModuleType = ModuleType.None;
		}

		public ModuleIdentityAttribute(string szID, string szName, string szDescription, string szProduct, ModuleType eModuleType)
		{
			m_szID = szID;
			m_szName = szName;
			m_szDescription = szDescription;
			m_szProduct = szProduct;
			m_eModuleType = eModuleType;
		}


		/// <summary>
		/// ID is a either sent in from the product or generated
		/// if it is genereated, it will be a GUID that should be persisted to the DLL
		/// </summary>
		public string ID
		{
			get{return m_szID;}
			set {m_szID = value;}
		}

		public string Name
		{
			get{return m_szName;}
			set{m_szName = value;}
		}

		public string Description
		{
			get{return m_szDescription;}
			set {m_szDescription = value;}
		}

		public ModuleType ModuleType
		{
			get{return m_eModuleType;}
			set {m_eModuleType = value;}
		}

		public string Product
		{
			get{return m_szProduct;}
			set{m_szProduct = value;}
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
	public sealed class ModuleContainerAttribute:Attribute
	{
		/// <summary>
		/// Carries no data; only its presence on a type matters.
		/// </summary>
		public ModuleContainerAttribute()
		{
			
		}
	}

	/// <summary>
	/// Several may be applied, but ModuleLocator reads only the first one it gets back.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public sealed class ModuleAssociationAttribute:Attribute
	{
		string m_szID;
		
		public string ID
		{
			get{return m_szID;}
			set{m_szID = value;}
		}

		public ModuleAssociationAttribute()
		{
			m_szID = string.Empty;
		}

		public ModuleAssociationAttribute(string szID)
		{
			m_szID = szID;
		}
	}
}
