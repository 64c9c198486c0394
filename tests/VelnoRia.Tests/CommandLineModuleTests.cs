/*
 * Runs the command-line module's -annotation command against a real chip run file and checks that
 * the sample names from a CSV reach the saved run. The test writes an empty ChipRun, a two-line
 * sample list and a minimal analysis-config XML, then calls InitializeCommandLine and
 * ProcessCommand with the same arguments. ChipRunFileEngine serves the module as its engine:
 * LoadFile opens the run, GetData hands it out, and SaveFile writes it back. The test then reopens
 * that file from disk to make its assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModuleManagement;
using ModuleManagement.Interfaces;
using Pelmemex.VelnoRia.DataModel;
using Xunit;

namespace VelnoRia.Tests
{
    /// <summary>Test engine: opens, hands out and saves one chip run file, as the command-line module asks;
    /// keeps the values set on keys.</summary>
    [ModuleIdentity("test-engine-1", "Test engine", "created by the module manager", "Pelmemex", ModuleType.Engine)]
    public class ChipRunFileEngine : IEngineModule
    {
        ChipRun run;
        public List<string> Calls { get; } = new List<string>();
        /// <summary>
        /// Returns 1 when ChipRun.Open gives null and 0 otherwise, with error always empty; the run
        /// stays open until SaveFile closes it.
        /// </summary>
        public int LoadFile(string fileName, out string error) { error = ""; run = ChipRun.Open(fileName, true); return run == null ? 1 : 0; }
        /// <summary>
        /// The fileName argument is ignored: the run is saved to its own Filename and then closed,
        /// so LoadFile must have set run first.
        /// </summary>
        public int SaveFile(string fileName) { ChipRun.SaveAs(run, run.Filename); run.CloseFile(); return 0; }
        /// <summary>
        /// Hands out the loaded run whatever data and guid are asked for, so the module edits the
        /// same object that SaveFile later writes.
        /// </summary>
        public int GetData(string data, string guid, out object o) { o = run; return 0; }
        public int SetData(string data, string guid, object o) => 0;
        public bool IsFileModified(string fileName) => false;
        public bool IsFileValid(string fileName) => true;
        public int InitializeEngine() => 0;
        public int DeinitializeEngine() => 0;
        /// <summary>
        /// Every keyed read fails with 1 and a null value.
        /// </summary>
        public int GetDataAt(string data, string key, string guid, out object o) { o = null; return 1; }
        public int SetDataAt(string data, string key, string guid, object o) { Calls.Add(data + " " + key + " " + o); return 0; }
        public int UpdateDataAt(string data, string key, string guid, object o) => 1;
        public int CloseFile() => 0;
        public int SaveFileAs(string fileName, string barcode) => 1;
        public bool CreateReport(int reportType, ref string line) => false;
        public event UpdateViewTaskModuleEvent UpdateModules;
        public event OnVelnoRiaReportProgress BackendReportProgress, FileReportProgress;
        public event OnVelnoRiaReportProgressCancelled BackendReportProgressCancelled;
        public event ReportProgressDelegate ReportProgressEvent;
        public event CancellationPendingDelegate CancellationPendingEvent;
        public IApplicationModule ApplicationModule { get; set; }
    }

    public class CommandLineModuleTests
    {
        // LoadEngineModule reads the App.xml beside Assembly.GetEntryAssembly(), which is null in
        // xunit's test AppDomain: the engine is attached as LoadEngineModule would attach it.
        class CommandLine : AbstractCommandLineModule
        {
            public CommandLine(string defaultConfiguration)
            {
                m_EngineModuleInstance = new ModuleInstance("engine", null, new ChipRunFileEngine());
                // Must equal the configName the test writes into AnalysisConfig, since the module
                // is built with this name.
                analysisFileNameWithoutExtension = defaultConfiguration;
            }
        }

        [Fact]
        public void AnnotationLoadsSampleDefinitionsIntoTheChipRun()
        {
            // A GUID-named directory keeps concurrent runs apart; the trailing separator lets
            // later paths be built by plain concatenation, as in dir + "ChipRun.bml".
            string dir = Path.Combine(Path.GetTempPath(), "cmdline" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            string configName = "cmdline" + Guid.NewGuid().ToString("N");
            // Two GetDirectoryName calls strip the file name and then its folder: an assembly at
            // .../bin/Debug/x.dll gives .../bin/AnalysisConfig.
            string configDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(ChipRun).Assembly.Location)), "AnalysisConfig");
            Directory.CreateDirectory(dir);
            // CreateDirectory does nothing if the folder exists; only the config file is removed
            // afterwards, so the folder is left in place.
            Directory.CreateDirectory(configDir);
            File.WriteAllText(Path.Combine(configDir, configName + ".xml"), "<AnalysisConfig/>");
            ChipRun run = new ChipRun();
            // An empty run is saved and closed first, so the file exists on disk when the command
            // opens it through the engine.
            ChipRun.SaveAs(run, dir + "ChipRun.bml");
            run.CloseFile();
            // One name per line; their order is the order the final assertion expects.
            File.WriteAllLines(dir + "samples.csv", new[] { "Liver", "Kidney" });
            try
            {
                string[] args = { "-annotation", "-c", dir + "ChipRun.bml", "-s", dir + "samples.csv" };
                ICommandLineModule module = new CommandLine(configName);
                // The module's message becomes the assertion's failure text, so a false return
                // shows why.
                Assert.True(module.InitializeCommandLine(args, out string message), message);
                Assert.True(module.ProcessCommand(args, out message), message);

                // Reading the run back from disk proves SaveFile wrote it; the file is closed at
                // once because only the loaded object is examined.
                ChipRun saved = ChipRun.Open(dir + "ChipRun.bml", false);
                saved.CloseFile();
                Assert.Equal(eContainerType.eChipContainer, saved.sampleContainer.ContainerType);
                // Assert.Equal on sequences compares element by element, so the names must come
                // back in the CSV's order.
                Assert.Equal(new[] { "Liver", "Kidney" }, saved.sampleContainer.Samples.Select(s => s.Name));
            }
            finally
            {
                // Runs even when an assertion fails, so neither the config file nor the temporary
                // directory outlives the test.
                File.Delete(Path.Combine(configDir, configName + ".xml"));
                Directory.Delete(dir, true);
            }
        }
    }
}
