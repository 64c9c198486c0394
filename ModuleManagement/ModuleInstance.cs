/*
 * Wraps one loaded module object together with its ModuleItem and an instance ID, and lets callers
 * ask which framework interfaces the object implements. Each constructor calls InitModule when the
 * object implements IFrameworkInit. DeleteModule calls UninitModule before dropping both
 * references. Each Supports... method first checks that a module object is held and then tests its
 * type, and the matching ...Interface property returns the cast object, or null when that check
 * fails.
 */
using System.Windows.Forms;
using System.ComponentModel.Composition ;
using ModuleManagement.Interfaces;

namespace ModuleManagement
{
	public class ModuleInstance
	{
		private string m_szInstanceID;
		private ModuleItem m_ModuleItem;
		private object m_ModuleObject;

		/// <summary>
		/// No module object is set here, so InitInterface is null and InitModule is not called.
		/// </summary>
		public ModuleInstance()
		{
			m_szInstanceID = string.Empty;
			if (InitInterface != null)
			{
				InitInterface.InitModule();
			}
		}

		/// <summary>
		/// The control is stored as the module object, so ViewUserControl and any interface the
		/// control implements are reached through the same properties.
		/// </summary>
		public ModuleInstance(string szID, ModuleItem moduleItem, UserControl ctrl)
		{
			m_szInstanceID = szID;
			m_ModuleItem = moduleItem;
			m_ModuleObject = ctrl;

			if (InitInterface != null)
			{
				InitInterface.InitModule();
			}
		}

		public ModuleInstance(string szID, ModuleItem moduleItem, object module)
		{
			m_szInstanceID = szID;
			m_ModuleItem = moduleItem;
			m_ModuleObject = module;
			if (InitInterface != null)
			{
				InitInterface.InitModule();
			}
		}

		/// <summary>
		/// Every Supports... method starts here, so all of them report false once DeleteModule has
		/// run.
		/// </summary>
		private bool IsValidModule()
		{
			if (m_ModuleObject != null)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Returns at once when no module is held, so a second call does not call UninitModule
		/// again. The object reference is cleared only after UninitModule, because InitInterface is
		/// derived from it.
		/// </summary>
		public void DeleteModule()
		{
            if (m_ModuleObject == null)
            {
                return;
            }
            if (InitInterface != null)
			{
				InitInterface.UninitModule();
			}

			m_ModuleObject = null;
			m_ModuleItem = null;
		}

		public bool SupportsApplicationInterface()
		{
			if (false == IsValidModule())
				return false;

			if (m_ModuleObject is IApplicationModule)
				return true;

			return false;
		}

		public bool SupportsViewModuleInterface()
		{
			if (false == IsValidModule())
				return false;

			if (m_ModuleObject is IViewModule)
				return true;

			return false;
		}

		public bool SupportsControllerModuleInterface()
		{
			if (false == IsValidModule())
				return false;

			if (m_ModuleObject is IControllerModule)
				return true;

			return false;
		}

		public bool SupportsTaskModuleInterface()
		{
			if (false == IsValidModule())
				return false;

			if (m_ModuleObject is ITaskModule)
				return true;

			return false;
		}

		public bool SupportsConfigurationInterface()
		{
			if (false == IsValidModule())
				return false;

			if (m_ModuleObject is IConfigurationModule)
				return true;

			return false;
		}

		public bool SupportsToolSingletonInterface()
		{
			if (false == IsValidModule())
				return false;

			if (m_ModuleObject is IToolSingleton)
				return true;

			return false;
		}

		public bool SupportsEngineModuleInterface()
		{
			if (false == IsValidModule())
				return false;

			if (m_ModuleObject is IEngineModule)
				return true;

			return false;
		}

        public bool SupportsCommandLineModuleInterface()
        {
            if (false == IsValidModule())
                return false;

            if (m_ModuleObject is ICommandLineModule)
                return true;

            return false;
        }


		public string ModuleInstanceID
		{
			get{return m_szInstanceID;}
		}

		/// <summary>
		/// Derived from the module object on each read rather than stored, so it becomes null as
		/// soon as DeleteModule clears that object.
		/// </summary>
		public IFrameworkInit InitInterface
		{
			get
			{
				if (null == m_ModuleObject)
					return null;

				return m_ModuleObject as IFrameworkInit;
			}
		}

		public IApplicationModule ApplicationInterface
		{
			get
			{
				if (SupportsApplicationInterface())
				{
					return (IApplicationModule)m_ModuleObject;
				}

				return null;
			}
		}

		public ITaskModule TaskInterface
		{
			get
			{
				if (SupportsTaskModuleInterface())
				{
					return (ModuleManagement.ITaskModule)m_ModuleObject;
				}

				return null;
			}
		}

		public IViewModule ViewModuleInterface
		{
			get
			{
				if (SupportsViewModuleInterface())
				{
					return (IViewModule)m_ModuleObject;
				}

				return null;
			}
		}

		public IConfigurationModule ConfigurationModuleInterface
		{
			get
			{
				if (SupportsConfigurationInterface())
				{
					return (ModuleManagement.IConfigurationModule)m_ModuleObject;
				}

				return null;
			}
		}

		public IControllerModule ControllerModuleInterface
		{
			get
			{
				if (SupportsControllerModuleInterface())
				{
					return (IControllerModule)m_ModuleObject;
				}

				return null;
			}
		}

		public ICommandLineModule CommandLineModuleInterface
		{
			get
			{
				if (SupportsCommandLineModuleInterface())
				{
					return (ICommandLineModule)m_ModuleObject;
				}

				return null;
			}
		}


		public ModuleItem ModuleItem
		{
			get{return m_ModuleItem;}
		}

		public object ModuleObject
		{
			get{return m_ModuleObject;}
		}

		/// <summary>
		/// Relies on the type test alone; a null module object fails it and yields null.
		/// </summary>
		public UserControl ViewUserControl
		{
			get
			{
				if (m_ModuleObject is UserControl)
				{
					return (UserControl)m_ModuleObject;
				}

				return null;
			}
		}

		public IEngineModule EngineModuleInterface
		{
			get
			{
				if (SupportsEngineModuleInterface())
				{
					return (IEngineModule)m_ModuleObject;
				}

				return null;
			}
		}

		public ModuleManagement.Interfaces.IToolSingleton ToolSingletonModuleInterface
		{
			get
			{
				if (SupportsToolSingletonInterface())
				{
					return (ModuleManagement.Interfaces.IToolSingleton)m_ModuleObject;
				}

				return null;
			}
		}
	}
}
