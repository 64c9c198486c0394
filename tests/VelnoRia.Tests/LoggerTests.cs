/*
 * Exercises the process-wide logger ActiveLog. Each test adds contexts and file writers, starts
 * logging, appends entries, stops, and then reads the files written into a per-test temp folder or
 * the configuration reloaded from XML. ActiveLog is shared by every test in the process, so the
 * constructor and Dispose both stop it and load an empty configuration, which keeps writers and
 * contexts from leaking between tests. Dispose also deletes the folder.
 */
using System;
using System.IO;
using Logger;
using Xunit;

namespace VelnoRia.Tests
{
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// The member's name and value are both expected in the error entry's text, as
        /// "ERR_GENERAL_EXCEPTION (-14400)".
        /// </summary>
        enum TestError { ERR_GENERAL_EXCEPTION = -14400 }

        /// <summary>
        /// A fresh GUID per test instance keeps repeated or parallel runs from reading each other's
        /// files. The folder is not created here: the writers create it, or the save test does.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "LoggerTests-" + Guid.NewGuid().ToString("N"));

        public LoggerTests()
        {
            // Stopping first closes any writer still open before its configuration is replaced.
            Log.ActiveLog.Stop();
            // An empty LogConfiguration element leaves no contexts or writers, so GetContext
            // returns null for any name until one is added.
            Log.ActiveLog.LoadConfigurationFromString("<LogConfiguration/>");
        }

        public void Dispose()
        {
            Log.ActiveLog.Stop();
            Log.ActiveLog.LoadConfigurationFromString("<LogConfiguration/>");
            // The guard is needed because a test that never writes or saves leaves no folder to
            // delete.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        // Main's default configuration (VelnoRiaDataCollection/VelnoRiaDataCollection.cs), LogPrefixPath = folder.
        void AddDefaults()
        {
            LogContext mainContext = new LogContext("VelnoRia");
            // The "*" pattern is the same one the third test puts in a Pattern element of its XML.
            mainContext.Add("*");
            Log.ActiveLog.AddContext(mainContext);
            // The first test shows that this Application-section writer also records entries
            // appended before any other section is entered.
            FileLogWriter applicationLogWriter = new FileLogWriter();
            applicationLogWriter.AddActivationSection(KnownLogActivations.Application);
            applicationLogWriter.ConfigurationTrigger = LogWriterConfigurationTrigger.Startup;
            applicationLogWriter.Configurations.Add("Path", Path.Combine(folder, "ApplicationLog.txt"));
            // The first test finds exactly two files, so in a single process the alternate,
            // process-id name is never used.
            applicationLogWriter.Configurations.Add("AlternatePath", Path.Combine(folder, "ApplicationLog-%%PROCESSID%%.txt"));
            applicationLogWriter.AddThreadActivation("*");
            Log.ActiveLog.Writers.Add(applicationLogWriter);
            // This writer is active only in the Constructor or ChipRun section, so "before
            // constructor" never reaches its file.
            FileLogWriter instanceLogWriter = new FileLogWriter();
            instanceLogWriter.AddThreadActivation("*");
            instanceLogWriter.AddActivationSection(KnownLogActivations.Constructor);
            instanceLogWriter.AddActivationSection("ChipRun");
            instanceLogWriter.ConfigurationTrigger = LogWriterConfigurationTrigger.Startup;
            // The name varies with the time, so the first test finds the file by the pattern
            // "InstanceLog-*.txt".
            instanceLogWriter.Configurations.Add("Path", Path.Combine(folder, "InstanceLog-%%DATETIME:yyyy-MM-dd@hh-mm-ss%%.txt"));
            instanceLogWriter.Configurations.Add("AlternatePath", Path.Combine(folder, "InstanceLog-%%DATETIME:yyyy-MM-dd@hh-mm-ss%%-%%PROCESSID%%.txt"));
            Log.ActiveLog.Writers.Add(instanceLogWriter);
            FileLogWriter chipRunLogWriter = new FileLogWriter();
            chipRunLogWriter.AddThreadActivation("*");
            chipRunLogWriter.AddActivationSection("ChipRun");
            // No run directory is configured in these tests, and the two-file count shows this
            // writer never creates a file.
            chipRunLogWriter.ConfigurationTrigger = LogWriterConfigurationTrigger.RunDirectoryConfigured;
            chipRunLogWriter.Configurations.Add("Path", "%%CHIPRUNPATH%%\\ChipRunLog.txt");
            chipRunLogWriter.Configurations.Add("AlternatePath", "%%CHIPRUNPATH%%\\ChipRunLog-%%PROCESSID%%.txt");
            // The second test checks that this Mode value survives a save and reload.
            chipRunLogWriter.Configurations.Add("Mode", "overwrite");
            Log.ActiveLog.Writers.Add(chipRunLogWriter);
        }

        [Fact]
        public void DefaultConfigurationWritesApplicationAndInstanceLogs()
        {
            AddDefaults();
            Log.ActiveLog.Start();
            Log.Append("before constructor");
            // From here on both writers are active, so every later entry must appear in both
            // files.
            Log.ActiveLog.EnterActivationSection(KnownLogActivations.Constructor);
            Log.ActiveLog.GetContext("VelnoRia").Begin("Initializing");
            // FormatContent's text follows the message after " | ", as "Temperature = 95.5".
            Log.Append("Setting temperature", Log.FormatContent("Temperature", 95.5));
            Log.AppendError(TestError.ERR_GENERAL_EXCEPTION, "Unable to home");
            Log.ActiveLog.GetContext("VelnoRia").End();
            Log.ActiveLog.Stop();
            // An entry appended after Stop must reach neither file.
            Log.Append("after stop");

            string application = File.ReadAllText(Path.Combine(folder, "ApplicationLog.txt"));
            string[] instances = Directory.GetFiles(folder, "InstanceLog-*.txt");
            Assert.Single(instances);
            string instance = File.ReadAllText(instances[0]);
            // Exactly two files means no alternate-path file and no chip-run file was created.
            Assert.Equal(2, Directory.GetFiles(folder).Length);
            foreach (string text in new[] { application, instance })
            {
                Assert.Contains("[Information] Setting temperature | Temperature = 95.5", text);
                Assert.Contains("[Error] Unable to home | ERR_GENERAL_EXCEPTION (-14400)", text);
                Assert.Contains("[VelnoRia] Begin Initializing", text);
                Assert.DoesNotContain("after stop", text);
            }
            Assert.Contains("before constructor", application);
            Assert.DoesNotContain("before constructor", instance);
        }

        [Fact]
        public void SavedConfigurationLoadsBackWithItsContext()
        {
            AddDefaults();
            string file = Path.Combine(folder, "LogConfig.xml");
            // SaveConfiguration writes into the folder, and nothing has created it yet in this
            // test.
            Directory.CreateDirectory(folder);
            Log.ActiveLog.SaveConfiguration(file);
            // Clearing the configuration first proves that the context found afterwards came from
            // the file.
            Log.ActiveLog.LoadConfigurationFromString("<LogConfiguration/>");
            Assert.Null(Log.ActiveLog.GetContext("VelnoRia"));

            Log.ActiveLog.LoadConfiguration(file);
            Assert.NotNull(Log.ActiveLog.GetContext("VelnoRia"));
            Assert.Equal(3, Log.ActiveLog.Writers.Count);
            // Writers keep their order through the round trip, so index 2 is still the chip-run
            // writer.
            Assert.Equal(LogWriterConfigurationTrigger.RunDirectoryConfigured, Log.ActiveLog.Writers[2].ConfigurationTrigger);
            Assert.Equal("overwrite", Log.ActiveLog.Writers[2].Configurations["Mode"]);
            Log.ActiveLog.Start();
            // After the reload, entering ChipRun still leaves the application writer recording the
            // entry.
            Log.ActiveLog.EnterActivationSection("ChipRun");
            Log.Append("in chip run");
            Log.ActiveLog.Stop();
            Assert.Contains("in chip run", File.ReadAllText(Path.Combine(folder, "ApplicationLog.txt")));
        }

        [Fact]
        public void ConfigurationWithoutVelnoRiaContextIsSeen()
        {
            Log.ActiveLog.LoadConfigurationFromString("<LogConfiguration><Context Name=\"Other\"><Pattern>*</Pattern></Context></LogConfiguration>");
            Assert.NotNull(Log.ActiveLog.GetContext("Other"));
            Assert.Null(Log.ActiveLog.GetContext("VelnoRia"));
            // A document whose root is not LogConfiguration is rejected with an exception rather
            // than loaded as empty.
            Assert.ThrowsAny<Exception>(() => Log.ActiveLog.LoadConfigurationFromString("<Other/>"));
        }
    }
}
