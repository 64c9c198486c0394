/*
 * Adds enabled plug-ins to the application. Each menu entry not marked Disabled goes into the
 * console's plug-in submenu. If the engine implements IPlugInReceptor, it gets the plug-in service
 * when an enabled component targets the receptor name "Engine". Set Console and Engine before
 * calling AddPlugIns.
 */
using System;
using Pelmemex.VelnoRia.Common.PlugInContract;
using ModuleManagement;

namespace Pelmemex.VelnoRia
{
	public class PlugInToVelnoRiaAdaptor
	{
		public IConsole Console { get; set; }
		public IEngineModule Engine { get; set; }

		private IPlugInService plugInService;

		public PlugInToVelnoRiaAdaptor(IPlugInService plugInService)
		{
			this.plugInService = plugInService;

		}

		public void AddPlugIns()
		{
			foreach (var mef in plugInService.PlugInMenuList)
			{
				if (!mef.Metadata.Disabled)
					Console.AddPlugInSubMenuItem(mef.Value.BarItem);
			}

			IPlugInReceptor plugInReceptor = Engine as IPlugInReceptor;
			if (plugInReceptor != null)
			{
				foreach (var mef in plugInService.PlugInComponents)
				{
					if (mef.Metadata.ReceptorName == "Engine" && !mef.Metadata.Disabled)
					{
						plugInReceptor.PlugInService = this.plugInService;
						// A single matching component is enough, so the service is assigned at
						// most once.
						break;
					}
				}
			}
		}
	}
}
