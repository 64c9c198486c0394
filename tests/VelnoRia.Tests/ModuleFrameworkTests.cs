/*
 * Checks two parts of the module framework from the outside. A UIController wired to an engine
 * must turn fired selection and user-call events into one engine call per selected key.
 * RecentFilesProvider must order, cap and store its file list so that a fresh provider reads it
 * back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ModuleManagement;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.RecentFiles;
using Xunit;

namespace VelnoRia.Tests
{
    public class ModuleFrameworkTests
    {
        [Fact]
        public void ControllerRelaysTheSelectionsCallToTheEngine()
        {
            ChipRunFileEngine engine = new ChipRunFileEngine();
            UIController controller = new UIController();
            controller.AddEngineInterface(engine);
            controller.InitModule();
            try
            {
                EventHub.Fire(this, FrameworkEvent.ChangeSelection, new SelectionEventArgs("", new List<KeyData> { new KeyData("A1"), new KeyData("B2") }));
                EventHub.Fire(this, FrameworkEvent.ChangeUserCall, new UserCallEventArgs(2, "Call"));
                // The calls are sorted before the comparison, so the keys may reach the engine in
                // either order; each entry joins the call name, one key and the number 2.
                Assert.Equal(new[] { "DATA::Call A1 2", "DATA::Call B2 2" }, engine.Calls.OrderBy(c => c));
            }
            finally
            {
                // UninitModule sits in finally so the controller is torn down even when the
                // assertion throws.
                controller.UninitModule();
            }
        }

        [Fact]
        public void RecentFilesPutTheLatestFirstKeepTheirMaximumAndReadBack()
        {
            // Sited as a form's designer sites it: Mono's settings need the component's site.
            RecentFilesProvider recent = new RecentFilesProvider(new Container()) { MaximumItems = 2, SettingsKey = "RecentFilesTest" };
            // With MaximumItems 2 the list goes x, then y x, then x y as the repeat moves to the
            // front, then z x as y falls off.
            foreach (string file in new[] { "x.bml", "y.bml", "x.bml", "z.bml" })
                recent.Add(file);
            recent.SaveComponentSettings();

            RecentFilesProvider reread = new RecentFilesProvider(new Container()) { SettingsKey = "RecentFilesTest" };
            reread.LoadComponentSettings();
            Assert.Equal(new[] { "z.bml", "x.bml" }, reread.Filenames.Cast<string>());
        }
    }
}
