/*
 * Checks shared helpers: path resolution from the working folder, registry values, refusal of an
 * encoded file, the timer dispatcher's periods, the thread manager's suspend and resume, and
 * interpolation over sample points. Tests that change process-wide state, the current directory or
 * the registry settings, put it back in finally or hold it in a RegistryKept that is disposed when
 * the test returns. Timing tests sleep in real time, so they assert wide ranges rather than exact
 * call counts.
 */
using System;
using System.IO;
using System.Threading;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Xunit;

namespace VelnoRia.Tests
{
    public class CommonTests
    {
        [Fact]
        public void PathsResolveFromTheParentOfTheWorkingFolder()
        {
            // A unique temporary application folder with a bin subfolder; the working folder is
            // set to bin, so its parent is the expected application folder.
            string app = Path.Combine(Path.GetTempPath(), "CommonTests-" + Guid.NewGuid().ToString("N"));
            string bin = Directory.CreateDirectory(Path.Combine(app, "bin")).FullName;
            string cwd = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(bin);
                XML_FILE_PATH.InitAppDirectories();
                // The expected folder is taken again from the current directory's parent, the same
                // place the paths are resolved from.
                app = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;
                Assert.Equal(app, DATA_FILE_PATH.ApplicationFolderPath);
                // Folder paths end with a directory separator, while file paths such as the log
                // configuration do not.
                Assert.Equal(Path.Combine(app, "Log") + Path.DirectorySeparatorChar, XML_FILE_PATH.LogFilePathName);
                // InitAppDirectories also creates the log folder, not just its path.
                Assert.True(Directory.Exists(XML_FILE_PATH.LogFilePathName));
                Assert.Equal(Path.Combine(app, "SystemConfig", "LogConfig.xml"), XML_FILE_PATH.strLogConfigXmlfile);
                Assert.Equal(Path.Combine(app, "SystemConfig", "StateMachine", "VacuumChuck.xml"), XML_FILE_PATH.VacuumChuckXmlFile);
                Assert.Equal(Path.Combine(app, "Data", "Images") + Path.DirectorySeparatorChar, DATA_FILE_PATH.ImageDataPath);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                // The paths are resolved again from the restored working folder before the
                // temporary tree, bin included, is deleted.
                XML_FILE_PATH.InitAppDirectories();
                Directory.Delete(app, true);
            }
        }

        [Fact]
        public void RegistryValueRoundTrip()
        {
            // The using declaration keeps the program's registry settings in a RegistryKept that
            // is disposed when the test returns.
            using var kept = RegistryKept.ProgramSettings();
            string name = "CommonTests-" + Guid.NewGuid().ToString("N");
            Assert.True(RegistryAccess.SetValue(name, true));
            bool value = false;
            Assert.True(RegistryAccess.GetValue(name, ref value));
            Assert.True(value);
            Assert.True(RegistryAccess.IsValueTrue(name));
            // A name that was never written makes GetValue return false.
            Assert.False(RegistryAccess.GetValue(name + "-missing", out string missing));
        }

        [Fact]
        public void CipherRefusesAnEncodedFile()
        {
            // Reading an encoded file is refused with NotSupportedException, and the message names
            // the file.
            var e = Assert.Throws<NotSupportedException>(() => Cipher.ReadEncodedFile("LogConfig.xmx", Cipher.Scheme.Aes256v1));
            Assert.Contains("LogConfig.xmx", e.Message);
        }

        [Fact]
        public void TimeDispatcherCallsARegisteredCallbackOnItsPeriod()
        {
            var dispatcher = new TimeDispatcher();
            int calls = 0;
            // A 40 ms period on a 20 ms tick over about 400 ms gives roughly 10 calls; the counter
            // is incremented with Interlocked because the callback may run off the test thread.
            dispatcher.Register(ms => Interlocked.Increment(ref calls), 40);
            dispatcher.Start(20);
            Thread.Sleep(400);
            dispatcher.Stop();
            Assert.InRange(calls, 2, 12);
        }

        [Fact]
        public void TimeDispatcherRegistersAgainAfterStop()
        {
            var dispatcher = new TimeDispatcher();
            dispatcher.Register(ms => { }, 40);
            dispatcher.Start(20);
            dispatcher.Stop();
            int calls = 0;
            dispatcher.Register(ms => Interlocked.Increment(ref calls), 40);
            dispatcher.Start(20);
            Thread.Sleep(400);
            dispatcher.Stop();
            Assert.InRange(calls, 2, 12);
        }

        [Fact]
        public void TimeDispatcherCallsAnIntervalShorterThanItsResolutionEveryTick()
        {
            var dispatcher = new TimeDispatcher();
            int calls = 0;
            // A 10 ms interval is shorter than the 20 ms tick, so the callback fires on each tick,
            // about 20 times in 400 ms.
            dispatcher.Register(ms => Interlocked.Increment(ref calls), 10);
            dispatcher.Start(20);
            Thread.Sleep(400);
            dispatcher.Stop();
            Assert.InRange(calls, 5, 25);
        }

        [Fact]
        public void ThreadManagerSuspendsTheStartedThreadsPastOneNotYetStarted()
        {
            // One thread is created and never started, and a second is started and waits on the
            // event; SuspendAllThreads must still succeed and suspend the running one.
            var manager = new CThreadManager();
            var go = new ManualResetEvent(false);
            manager.CreateThread("not started", ThreadPriority.Normal, () => { }, null, null);
            Thread running = manager.CreateThread("running", ThreadPriority.Normal, () => go.WaitOne(), null, null);
            // As a background thread, the waiting thread cannot keep the process alive if the test
            // fails before the event is set.
            running.IsBackground = true;
            running.Start();
            Assert.True(manager.SuspendAllThreads());
            Assert.NotEqual((ThreadState)0, running.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested));
            Assert.True(manager.ResumeAllThreads());
            go.Set();
            Assert.True(running.Join(5000));
        }

        [Fact]
        public void ApproximationInterpolatesExtrapolatesAndTakesTheReference()
        {
            // Points (500, 10), (600, 20) and (700, 40): at 650 the line from 20 to 40 gives 30;
            // at 450 the first segment's slope of 0.1 extrapolates to 10 - 5 = 5; at 600 the
            // sample value 20 is returned.
            double[] x = { 500, 600, 700 }, y = { 10, 20, 40 };
            double r = 0;
            Assert.True(Utilities.GetApproximationAtX(x, y, 3, eApproximationMethod.First, eApproximationMethod.First, 650, ref r));
            Assert.Equal(30, r, 9);
            Assert.True(Utilities.GetApproximationAtX(x, y, 3, eApproximationMethod.First, eApproximationMethod.First, 450, ref r));
            Assert.Equal(5, r, 9);
            Assert.True(Utilities.GetApproximationAtX(x, y, 3, eApproximationMethod.Auto, eApproximationMethod.Auto, 600, ref r));
            Assert.Equal(20, r, 9);
            Assert.True(Utilities.GetApproximationAtXWithReference(x, y, 3, eApproximationMethod.First, eApproximationMethod.First, 600, 700, ref r));
            Assert.Equal(20, r, 9);
        }
    }
}
