using System;
using System.IO;
using System.Reflection;

namespace ModuleManagement
{
    /// <summary>
    /// Names the parent module (by ID) of a module class; a class may name several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class ModuleParentAttribute : Attribute
    {
        public ModuleParentAttribute(string parent) { Parent = parent; }
        public string Parent { get; set; }
    }

    /// <summary>
    /// Creates module instances from the items module discovery found: the item's class is made
    /// from its library and wrapped in a ModuleInstance with a new instance ID. Null when the class
    /// can't be made or lacks the module interface asked for.
    /// </summary>
    public class ModuleManager
    {
        public ModuleInstance CreateEngineModule(ModuleItem item) { return Create(item, m => m.SupportsEngineModuleInterface()); }
        public ModuleInstance CreateControllerModule(ModuleItem item) { return Create(item, m => m.SupportsControllerModuleInterface()); }
        public ModuleInstance CreateViewModule(ModuleItem item) { return Create(item, m => m.SupportsViewModuleInterface()); }
        public ModuleInstance CreateTaskModule(ModuleItem item) { return Create(item, m => m.SupportsTaskModuleInterface()); }

        private static ModuleInstance Create(ModuleItem item, Func<ModuleInstance, bool> supports)
        {
            if (item == null)
                return null;
            try
            {
                Assembly assembly = string.IsNullOrEmpty(item.DllName) ? Assembly.GetExecutingAssembly() : Assembly.LoadFrom(item.DllName);
                Type type = assembly.GetType(item.ClassType, true);
                ModuleInstance instance = new ModuleInstance(Guid.NewGuid().ToString(), item, Activator.CreateInstance(type));
                if (supports(instance))
                    return instance;
                instance.DeleteModule();
            }
            catch (Exception e)
            {
                Console.WriteLine("Can't create module {0}.  {1}", item.ClassType, e.Message);
            }
            return null;
        }
    }

    public static class ModuleUtility
    {
        /// <summary>
        /// The module ID of a module object (its ModuleIdentity attribute) or of a ModuleInstance
        /// (its item's ID); empty when there is none.
        /// </summary>
        public static string ModuleGUID(object module)
        {
            ModuleInstance instance = module as ModuleInstance;
            if (instance != null)
                return instance.ModuleItem != null ? instance.ModuleItem.ID : ModuleGUID(instance.ModuleObject);
            if (module == null)
                return string.Empty;
            object[] attributes = module.GetType().GetCustomAttributes(typeof(ModuleIdentityAttribute), true);
            return attributes.Length > 0 ? ((ModuleIdentityAttribute)attributes[0]).ID : string.Empty;
        }

        /// <summary>The folder of a path, without its trailing separator.</summary>
        public static string GetFolderPath(string path) { return Path.GetDirectoryName(path); }

        public static string GetNameWithoutExtension(string path)
        {
            return Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, Path.GetFileNameWithoutExtension(path));
        }
    }
}
