/*
 * Checks how VelnoRiaAutomaticSimulation reports run setup through its trigger events, which
 * raised collects by name in firing order. Three loads that have nothing usable each raise the
 * invalid-load event. A network path opens a new run with a cache directory, and a protocol loads
 * only once a passive reference dye and a probe are set.
 */
using System.Collections.Generic;
using System.IO;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using StateMachine;
using Xunit;

namespace VelnoRia.Tests
{
    public class StateMachineRunSetUpTests
    {
        [Fact]
        public void RunSetUpRefusesWhatItCannotLoadAndCachesANetworkRun()
        {
            // The using declaration holds this until the method returns, so it spans the
            // LastCrashedProjectPath write below.
            using var kept = RegistryKept.ProgramSettings();
            VelnoRiaAutomaticSimulation environment = new VelnoRiaAutomaticSimulation();
            string invalid = VelnoRiaEventNames.InvalidLoadParameters;
            foreach (string name in new[] { invalid, VelnoRiaEventNames.NewRunLoaded, "PROTOCOL_LOADED", VelnoRiaEventNames.RecoveryLoaded, VelnoRiaEventNames.AutomationProtocolLoaded })
                environment.AddEvent(new TriggerEvent(name));
            List<string> raised = new List<string>();
            environment.EventTriggered += (sender, args) => raised.Add(args.TriggerEvent.Name);

            // An empty run path, an empty crashed-project path and a project file that does not
            // exist each raise one invalid-load event.
            Assert.False(environment.CreateNewRun(""));
            RegistryAccess.SetValue(RegistryAccess.LastCrashedProjectPath, "");
            environment.CreateRunFromRecovery();
            environment.RunAutomationProject(Path.Combine(Path.GetTempPath(), "no-such-project.xml"), null);
            Assert.Equal(new[] { invalid, invalid, invalid }, raised);

            raised.Clear();
            string share = @"\\server\share\run";
            Assert.True(environment.CreateNewRun(share));
            ChipRunInformation run = new ChipRunInformation { Path = share };
            environment.LoadProtocol(run); // no reference dye nor probes
            run.ReferenceDye = System.Array.Find(environment.Dyes, dye => dye.bCanBeUsedAsPassiveReference);
            run.Probes.Add(environment.Probes[0]);
            environment.LoadProtocol(run);
            // NewRunLoaded comes from CreateNewRun, then invalid from the bare protocol load, then
            // PROTOCOL_LOADED once the dye and probe are set.
            Assert.Equal(new[] { VelnoRiaEventNames.NewRunLoaded, invalid, "PROTOCOL_LOADED" }, raised);
            // The share path turns caching on and creates the cache directory, which is removed
            // here after the check.
            Assert.True(environment.UseCache);
            Assert.True(Directory.Exists(environment.ChipRunInformation.CachePath));
            Directory.Delete(environment.ChipRunInformation.CachePath);
        }
    }
}
