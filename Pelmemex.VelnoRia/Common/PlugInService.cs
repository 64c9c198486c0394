using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using DevExpress.XtraBars;
using Pelmemex.VelnoRia.Common.PlugInContract;

namespace Pelmemex.VelnoRia.Common.PlugInContract
{
    /// <summary>Metadata of an exported plug-in: a disabled one is not added.</summary>
    public interface IPlugInAttribute
    {
        [DefaultValue(false)]
        bool Disabled { get; }
    }

    /// <summary>Metadata of a plug-in component: the receptor (e.g. "Engine") it is meant for.</summary>
    public interface IPlugInComponentAttribute : IPlugInAttribute
    {
        [DefaultValue("")]
        string ReceptorName { get; }
    }

    /// <summary>A plug-in that adds a menu item to the shell's plug-in menu.</summary>
    public interface IPlugInMenu
    {
        BarItem BarItem { get; }
    }

    /// <summary>A plug-in that works for a receptor.</summary>
    public interface IPlugInComponent
    {
    }

    /// <summary>A module that takes the plug-in service (the engine).</summary>
    public interface IPlugInReceptor
    {
        IPlugInService PlugInService { get; set; }
    }

    public interface IPlugInService
    {
        void InitializePlugIns();
        IEnumerable<Lazy<IPlugInMenu, IPlugInAttribute>> PlugInMenuList { get; }
        IEnumerable<Lazy<IPlugInComponent, IPlugInComponentAttribute>> PlugInComponents { get; }
    }
}

namespace Pelmemex.VelnoRia.Common.PlugIn
{
    /// <summary>
    /// Finds the MEF exports of IPlugInMenu and IPlugInComponent in the libraries of the
    /// "PlugIns" folder beside the program. No folder, no plug-ins.
    /// </summary>
    public class PlugInService : IPlugInService
    {
        public static PlugInService Instance { get; } = new PlugInService();

        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IPlugInMenu, IPlugInAttribute>> menus = new Lazy<IPlugInMenu, IPlugInAttribute>[0];

        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IPlugInComponent, IPlugInComponentAttribute>> components = new Lazy<IPlugInComponent, IPlugInComponentAttribute>[0];

        private CompositionContainer container;

        public string PlugInFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns");

        public void InitializePlugIns()
        {
            if (container != null || !Directory.Exists(PlugInFolder))
                return;
            container = new CompositionContainer(new DirectoryCatalog(PlugInFolder));
            container.ComposeParts(this);
        }

        public IEnumerable<Lazy<IPlugInMenu, IPlugInAttribute>> PlugInMenuList { get { return menus; } }

        public IEnumerable<Lazy<IPlugInComponent, IPlugInComponentAttribute>> PlugInComponents { get { return components; } }
    }
}
