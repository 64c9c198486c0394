/*
 * Starts the data collection GUI process. It first loads the logging configuration, or builds a
 * default one, and starts the log. It then makes sure the firewall rules for its TCP ports exist,
 * parses the -connect and -mode arguments, and builds a VelnoRiaApplicationContext, either as a
 * remote client of a server or as a local executor with its own server. A named mutex keeps a
 * second local instance from starting, and Application.Run blocks until the GUI closes. After
 * that, Main releases the mutex, waits for the client to stop, stops the executor side and then
 * stops the log.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Threading;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.IO;
using Automation;
using Pelmemex.VelnoRia.Common;
using StateMachine;
using Pelmemex.VelnoRia.Common;
using Logger;

namespace VelnoRiaDataCollection
{
    static class Program
    {
        /// <summary>
        /// Set in Main only once construction succeeds; Main's shutdown steps and Disconnect read
        /// it, and it stays null after a declined lamp/fan dialog.
        /// </summary>
        private static VelnoRiaApplicationContext context;
        /// <summary>
        /// Holds the single-instance mutex for the whole GUI session; Main releases it only after
        /// Application.Run returns.
        /// </summary>
        private static Mutex mutexSoftwareRunning = null;
        /// <summary>
        /// Concatenated directly with the critical log file name, so it must end with a path
        /// separator for the file to land inside that directory.
        /// </summary>
        private static String errLogFileDirectory = null;
        [STAThread]
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);            
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

            // Gates Application.Run; it stays false only when the lamp/fan dialog is not answered
            // Yes, since every other failure path returns before the run.
            Boolean bLoginSuccess = false;

            XML_FILE_PATH.InitAppDirectories();
            errLogFileDirectory = XML_FILE_PATH.LogFilePathName;

            Boolean bLogDefaltConfig = false;
            Boolean bSaveDefaultConfig = false;
            // The configuration may exist as plain XML or as an encrypted copy; the plain file
            // wins when both exist.
            Boolean xmlExists = File.Exists(XML_FILE_PATH.strLogConfigXmlfile);
            string encodedXmlFile = string.Copy(XML_FILE_PATH.strLogConfigXmlfile);
            // The encrypted copy's name is the plain path with its last character replaced by "x",
            // so a path ending in ".xml" becomes one ending in ".xmx".
            encodedXmlFile = encodedXmlFile.Remove(encodedXmlFile.Length - 1) + "x";
            Boolean encodedXmlExists = File.Exists(encodedXmlFile);
            if (xmlExists || encodedXmlExists)
            {
                string config;
                try
                {
                    if (xmlExists)
                    {
                        Log.ActiveLog.LoadConfiguration(XML_FILE_PATH.strLogConfigXmlfile);
                    }
                    else
                    {
                        using (FileStream ff = new FileStream(encodedXmlFile, FileMode.Open))
                        {
                            // The encrypted copy is decrypted into a string with the AES-256
                            // scheme and then loaded like the XML text.
                            config = Cipher.ReadEncodedFile(ff, Cipher.Scheme.Aes256v1);
                        }
                        Log.ActiveLog.LoadConfigurationFromString(config);
                    }

                    // A configuration that loads but lacks the "VelnoRia" context falls back to
                    // defaults without overwriting the file on disk, whereas a load failure or no
                    // file at all also saves the defaults.
                    if (Log.ActiveLog.GetContext("VelnoRia") == null)
                    {
                        MessageBox.Show("The log configuration does not contain the required context 'VelnoRia'. The log will use the default configuration");
                        bLogDefaltConfig = true;
                        bSaveDefaultConfig = false;
                    }
                }
                catch (System.Exception)
                {
                    // Any exception while reading, decrypting or loading switches to defaults and
                    // saves them, so the next start finds a plain file.
                    bLogDefaltConfig = true;
                    bSaveDefaultConfig = true;
                }
            }
            else
            {
                bLogDefaltConfig = true;
                bSaveDefaultConfig = true;
            }

            // The default has one "VelnoRia" context matching "*" and three file writers; each
            // AlternatePath adds the %%PROCESSID%% token to the Path name.
            if (bLogDefaltConfig)
            {
                LogContext mainContext = new LogContext("VelnoRia");
                mainContext.Add("*");
                Log.ActiveLog.AddContext(mainContext);
                // The application log is configured at startup and receives the Application
                // activation section from every thread.
                FileLogWriter applicationLogWriter = new FileLogWriter();
                applicationLogWriter.AddActivationSection(KnownLogActivations.Application);
                applicationLogWriter.ConfigurationTrigger = LogWriterConfigurationTrigger.Startup;
                applicationLogWriter.Configurations.Add("Path", Path.Combine(XML_FILE_PATH.LogPrefixPath, "ApplicationLog.txt"));
                applicationLogWriter.Configurations.Add("AlternatePath", Path.Combine(XML_FILE_PATH.LogPrefixPath, "ApplicationLog-%%PROCESSID%%.txt"));
                applicationLogWriter.AddThreadActivation("*");
                Log.ActiveLog.Writers.Add(applicationLogWriter);
                // The instance log gets a new timestamped file per launch and takes the
                // Constructor and ChipRun sections; Main enters Constructor just before
                // Application.Run and leaves it after.
                FileLogWriter instanceLogWriter = new FileLogWriter();
                instanceLogWriter.AddThreadActivation("*");
                instanceLogWriter.AddActivationSection(KnownLogActivations.Constructor);
                instanceLogWriter.AddActivationSection("ChipRun");
                instanceLogWriter.ConfigurationTrigger = LogWriterConfigurationTrigger.Startup;
                instanceLogWriter.Configurations.Add("Path", Path.Combine(XML_FILE_PATH.LogPrefixPath, "InstanceLog-%%DATETIME:yyyy-MM-dd@hh-mm-ss%%.txt"));
                instanceLogWriter.Configurations.Add("AlternatePath", Path.Combine(XML_FILE_PATH.LogPrefixPath, "InstanceLog-%%DATETIME:yyyy-MM-dd@hh-mm-ss%%-%%PROCESSID%%.txt"));
                Log.ActiveLog.Writers.Add(instanceLogWriter);
                // The chip-run log is only configured once a run directory is known, writes under
                // %%CHIPRUNPATH%% and overwrites rather than appends.
                FileLogWriter chipRunLogWriter = new FileLogWriter();
                chipRunLogWriter.AddThreadActivation("*");
                chipRunLogWriter.AddActivationSection("ChipRun");
                chipRunLogWriter.ConfigurationTrigger = LogWriterConfigurationTrigger.RunDirectoryConfigured;
                chipRunLogWriter.Configurations.Add("Path", "%%CHIPRUNPATH%%\\ChipRunLog.txt");
                chipRunLogWriter.Configurations.Add("AlternatePath", "%%CHIPRUNPATH%%\\ChipRunLog-%%PROCESSID%%.txt");
                chipRunLogWriter.Configurations.Add("Mode", "overwrite");
                Log.ActiveLog.Writers.Add(chipRunLogWriter);
            }
            // Defaults are always saved as plain XML to the plain path, even when only the
            // encrypted copy existed but failed to load.
            if (bSaveDefaultConfig)
            {
                try
                {
                    Log.ActiveLog.SaveConfiguration(XML_FILE_PATH.strLogConfigXmlfile);
                }
                catch (System.Exception)
                {
                    MessageBox.Show("Unable to save the default configuration at ..\\SystemConfig\\LogConfig.xml");
                }
            }

            // Every Log.Append below depends on the log having been started here.
            Log.ActiveLog.Start();

            context = null;
            try
            {
                // Before starting the software. Firewall rules should add.
                AddFirewallRules();

                bool client = false;
                string serverAddress = null;
                VelnoRiaExecutorMode mode = VelnoRiaExecutorMode.Real;
                // Scans all arguments; unknown ones are ignored and a flag's value is also
                // examined on the next pass. For "-connect host -mode simulation", client becomes
                // true, serverAddress "host", and mode is parsed from "simulation".
                for (int i = 0; i < args.Length; i++)
                {
                    if (String.Compare(args[i], "-connect", true) == 0)
                    {
                        // A value starting with "-" counts as missing, so "-connect -mode real"
                        // fails instead of taking "-mode" as the address.
                        if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                        {
                            client = true;
                            serverAddress = args[i + 1];
                        }
                        else
                        {
                            // Caught by the ArgumentException branch below, which shows this
                            // message and kills the process.
                            throw new ArgumentException("Missing argument on -connect flag");
                        }
                    }
                    else if (String.Compare(args[i], "-mode", true) == 0)
                    {
                        if (i + 1 < args.Length)
                        {
                            try
                            {
                                // Parsing ignores case, so "Simulation" and "simulation" match the
                                // same value; the mode only matters in local mode, since the
                                // client constructor does not take it.
                                mode = (VelnoRiaExecutorMode)Enum.Parse(typeof(VelnoRiaExecutorMode), args[i + 1], true);
                                continue;
                            }
                            catch
                            {
                                // Any parse failure becomes an ArgumentException without an inner
                                // exception, so the handler logs only its own message and stack.
                                throw new ArgumentException("Invalid VelnoRia running mode. Possible values are: simulation, automaticsimulation and real");
                            }
                        }
                        throw new ArgumentException("Missing argument on -mode flag");
                    }
                }

                // Remote mode skips both the single-instance mutex and the lamp/fan check.
                if (client)
                {
                    Log.Append(LogEventLevel.Information, "Starting as a remote client. Looking for a server at " + serverAddress);
                    context = new VelnoRiaApplicationContext(serverAddress);
                    bLoginSuccess = true;
                }
                else
                {
                    //check for prevoius instance
                    Mutex mutexVelnoRia = null;
                    try
                    {
                        // OpenExisting throws when no mutex of that name exists, which the catch
                        // turns into a null reference meaning no other instance.
                        mutexVelnoRia = Mutex.OpenExisting("MP-7C4B779F2791");
                    }
                    catch (System.Exception)
                    {
                        // Mutex doesn't exist
                    }

                    if (mutexVelnoRia == null)
                    {
                        bool bolSoftwareIsRunning = true;
                        // create mutex
                        mutexVelnoRia = new Mutex(true, "MP-7C4B779F2791", out bolSoftwareIsRunning);
                        // Created with initial ownership by this thread, which is also the thread
                        // that releases it after Application.Run.
                        mutexSoftwareRunning = mutexVelnoRia;
                    }
                    else
                    {
                        // The message treats an existing mutex as a running instance of either
                        // this application or the ICP one.
                        MessageBox.Show("Velnoria Data Collection or Velnoria ICP is already running", "Information");
                        // Kill ends the process at once, so the following return is not normally
                        // reached and the mutex is never created.
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                        return;
                    }

                    Log.Append(LogEventLevel.Information, "Starting as a local client in mode " + mode.ToString());

                    string strBMLampFanFailure = null;
                    RegistryAccess.ApplicationKey = "VelnoRia Data Collection";
                    RegistryAccess.GetLocalMachineValue(RegistryAccess.LastLampFanFailure, ref strBMLampFanFailure);
                    // Only the exact value "ERROR" left in the registry triggers the dialog; a
                    // missing value or any other string counts as no failure.
                    if (strBMLampFanFailure == "ERROR")
                    {
                        LampFanErrorForm f = new LampFanErrorForm();
                        // Only a Yes answer continues; the value is then reset to "OK" so the next
                        // launch does not ask again.
                        bLoginSuccess = f.ShowDialog() == DialogResult.Yes;
                        if (bLoginSuccess)
                        {
                            RegistryAccess.SetLocalMachineValue(RegistryAccess.LastLampFanFailure, "OK");

                        }
                    }
                    else
                    {
                        bLoginSuccess = true;
                    }

                    // On any other answer context stays null and Application.Run is skipped, while
                    // the shutdown steps below still run with their null checks.
                    if (bLoginSuccess)
                        context = new VelnoRiaApplicationContext(mode);
                }
            }
            catch (Exception e)
            {
                // CannotLockException and RemotingException come from connecting to a remote
                // server; ArgumentException covers bad command lines; anything else is reported
                // with its stack trace.
                if (e is CannotLockException)
                {
                    Log.Append(LogEventLevel.Error, "Could not create the application context: the server is already locked by another client");
                    MessageBox.Show("The server is already locked by another client. Only one client at any given time can lock the server");
                }
                else if (e is System.Runtime.Remoting.RemotingException)
                {
                    Log.Append(LogEventLevel.Error, "Could not create the application context: the server is unreachable");
                    MessageBox.Show("The server could not be reached");
                }
                else if (e is ArgumentException)
                {
                    if (e.InnerException != null)
                    {
                        Log.Append(LogEventLevel.Error, "Could not create the application context: invalid command line arguments",
                            e.Message, e.StackTrace, e.InnerException.Message, e.InnerException.StackTrace);                        
                    }
                    else
                    {
                        Log.Append(LogEventLevel.Error, "Could not create the application context: invalid command line arguments",
                        e.Message, e.StackTrace);                        
                    }
                    MessageBox.Show("Invalid command line arguments:\n  " + e.Message);
                }
                else
                {
                    Log.Append(LogEventLevel.Error, "Unable to start the application",
                        e.Message, e.StackTrace);                    
                    MessageBox.Show("The application was unable to start: \n" + e.Message + "\n" + e.StackTrace);
                }
                // Forms are closed before the kill; Kill normally ends the process, and return is
                // only reached if it throws.
                CloseForms();
                try
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch
                {
                }
                return;
            }

            // Entering the Constructor section here routes the header and the whole session to the
            // instance log until the matching exit after the run.
            Log.ActiveLog.EnterActivationSection(KnownLogActivations.Constructor);
            Dictionary<string, Object> header = Log.ActiveLog.BuildCommonHeader();
            Log.AppendHeader("System Information", header);
            try
            {
                if (bLoginSuccess)
                {
                    Application.Run(context);
                }
            }
            catch (Exception e)
            {                
                Log.Append(LogEventLevel.Critical, "Global application exception ");
                Dictionary<string, Object> dict = new Dictionary<string, Object>();
                dict.Add("Message", e.Message);
                dict.Add("Stack trace", e.StackTrace);
                Exception inner = e.InnerException;
                int i = 1;
                // Walks the inner exception chain with a counter so keys stay unique; two nested
                // inner exceptions give "Inner exception 1" and "Inner exception 2" with their
                // stack traces.
                while (inner != null)
                {
                    dict.Add("Inner exception " + i, inner.Message);
                    dict.Add("Inner stack trace " + i, inner.StackTrace);
                    inner = inner.InnerException;
                    i++;
                }
                Log.AppendHeader("Exception details", dict);

                // The section is exited and the log stopped first, because FailFast ends the
                // process without running finally blocks or the remaining shutdown.
                Log.ActiveLog.ExitActivationSection(KnownLogActivations.Constructor);
                Log.Append(LogEventLevel.Critical, "Application has terminated with an unexpected exception: " + e.Message + "\n" + e.StackTrace);
                Log.ActiveLog.Stop();                
                Environment.FailFast("Application has terminated with an unexpected exception: " + e.Message);
                return;
            }
            try
            {
                // Released before waiting for the context to stop; a failed release is ignored so
                // shutdown continues.
                if (mutexSoftwareRunning != null) mutexSoftwareRunning.ReleaseMutex();
            }
            catch
            {
            }

            Log.ActiveLog.ExitActivationSection(KnownLogActivations.Constructor);
            Log.Append(LogEventLevel.Information, "Stopping application");
            // When the client does not stop in time the process is killed, so StopServer below
            // runs only after a clean stop or when the kill fails.
            if (context != null && !context.WaitForStop())
            {
                Log.Append(LogEventLevel.Error, "Timeout while waiting for application to stop");
                try
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch
                {
                }
            }

            // Only has an effect in local mode, where an executor exists.
            if (context != null) context.StopServer();
            Log.Append(LogEventLevel.Information, "Application has terminated");
            Log.ActiveLog.Stop();

        }

        /// <summary>
        /// Writes one file per exception, named "CriticalErrorLog-yyyy-MM-dd@HH-mm-ss.txt" on a
        /// 24-hour clock; any write failure is ignored so the handler itself never throws.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(errLogFileDirectory + "CriticalErrorLog" + DateTime.Now.ToString("-yyyy-MM-dd@HH-mm-ss") + ".txt"))
                {
                    sw.WriteLine(String.Format("Global unhandled application exception {0}", e.ExceptionObject));
                }
            }
            catch
            {
            }
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Forms owned by another thread are closed through Invoke on that thread; a failure on one
        /// form is skipped, and the outer catch stops the loop if enumeration throws.
        /// </summary>
        public static void CloseForms()
        {
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    try
                    {
                        if (form.InvokeRequired)
                        {
                            form.Invoke((MethodInvoker)(() =>
                            {
                                form.Close();
                            }));
                        }
                        else
                        {
                            form.Close();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only a remote client disconnects; when context is still null the resulting exception is
        /// swallowed, so the call does nothing.
        /// </summary>
        public static void Disconnect()
        {
            try
            {
                context.Detach();
            }
            catch
            {
            }
        }

        /*
        * Add Firewall Rules 
        */
        private static void AddFirewallRules()
        {
            // Each rule is added only when netsh does not report one of that name, so repeated
            // starts add no duplicates; exceptions reach Main's generic handler, which kills the
            // process.
            try
            {
                string strInbound = "FLDMDCSiLAIn";
                string strOutbound = "FLDMDCSiLAOut";

                if (!isFirewallRuleExist(strInbound))
                {
                    // Inbound covers three port ranges, one more than outbound, and 65430-65440 is
                    // opened inbound only.
                    addFirewallRule(strInbound, "in", "7100-7110,7999-8010,65430-65440");
                    Log.Append(LogEventLevel.Information, "Add firewall inbound rule " + strInbound);
                }

                if (!isFirewallRuleExist(strOutbound))
                {
                    addFirewallRule(strOutbound, "out", "7100-7110,7999-8010");
                    Log.Append(LogEventLevel.Information, "Add firewall outbound rule " + strOutbound);
                }
            }
            catch
            {
                throw;
            }
        }

        /*
        * Check firewall rule already exist
        */
        private static Boolean isFirewallRuleExist(string ruleName)
        {
            // Runs netsh without a window and reads its redirected output line by line to decide
            // whether the named rule exists.
            System.Diagnostics.ProcessStartInfo procStartInfo = null;
            string result = string.Empty;

            try
            {
                using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
                {
                    // command to execute
                    string command = string.Format("advfirewall firewall show rule name=\"{0}\"", ruleName);

                    // instantiate process
                    procStartInfo = new System.Diagnostics.ProcessStartInfo("netsh", command);
                    proc.StartInfo = procStartInfo;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.Start();

                    // The rule is taken to be missing if a line of netsh output, with its spaces
                    // removed, starts with "Norulesmatch", or if netsh exits with a non-zero code.
                    while ((result = proc.StandardOutput.ReadLine()) != null)
                    {
                        // Check rule is exisit or not
                        if (result.Replace(" ", string.Empty).StartsWith("Norulesmatch"))
                        {
                            return false;
                        }

                    }
                    // The output is read to its end before waiting, so the wait cannot block on a
                    // full output pipe.
                    proc.WaitForExit();
                    // A non-zero exit code also counts as missing, so the rule is then added.
                    if (proc.ExitCode != 0)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // True only when no "No rules match" line appeared and netsh exited with code zero.
            return true;
        }

        /*
         * Add firewall rule with given ports that applications can be communicated
         */
        private static void addFirewallRule(string ruleName, string direction, string ports)
        {
            // Starts netsh with an add rule command allowing TCP on the given local ports in the
            // given direction. It returns once the process has started, without waiting for it or
            // reading its exit code.
            System.Diagnostics.ProcessStartInfo procStartInfo = null;
            string result = string.Empty;

            try
            {
                using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
                {
                    // command to execute
                    string command = string.Format("advfirewall firewall add rule name=\"{0}\" dir={1} localport={2} protocol=TCP action=allow"
                        , ruleName, direction, ports);

                    // instantiate process
                    procStartInfo = new System.Diagnostics.ProcessStartInfo("netsh", command);
                    proc.StartInfo = procStartInfo;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.Start();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

    /// <summary>
    /// Runs in one of two modes chosen by the constructor: remote, which holds only a GUIClient, or
    /// local, which holds an executor, its server and a GUILocalClient. The fields of the unused
    /// mode stay null, and each method below picks its behavior by which fields are set.
    /// </summary>
    public class VelnoRiaApplicationContext : ApplicationContext
    {
        GUIClient client = null;
        GUILocalClient localClient = null;
        VelnoRiaExecutor velnoria = null;
        IAutomationServer server = null;

        /// <summary>
        /// Remote mode connects the client and creates no executor or server, so StopServer later
        /// does nothing.
        /// </summary>
        public VelnoRiaApplicationContext(string serverAddress)
        {
            client = new GUIClient();
            // The remote server is always reached on port 8000 at the "velnoriaserver.rem" object
            // URI, and 8000 lies inside the 7999-8010 range opened above.
            client.Connect(serverAddress, 8000, "velnoriaserver.rem");
        }

        /// <summary>
        /// Local mode starts both environments before the executor, each under its own name, then
        /// wraps the executor in a server and connects the local GUI client to it.
        /// </summary>
        public VelnoRiaApplicationContext(VelnoRiaExecutorMode mode)
        {
            velnoria = new VelnoRiaExecutor(mode);

            (velnoria.Environment as AsynchronousEnvironment).Start("VelnoRia");
            (velnoria.AnalysisEnvironment as AsynchronousEnvironment).Start("VelnoRia.Analysis");
            (velnoria as AsynchronousExecutor).Start("VelnoRia.Executor");

            // This local variable shadows the field and is stored into it on the next line, so the
            // field holds the server for this mode.
            VelnoRiaServer server = new VelnoRiaServer(velnoria);
            this.server = server;

            localClient = new GUILocalClient(server);
            localClient.Connect();
        }

        public void Detach()
        {
            if (client != null)
                client.Disconnect();
        }

        /// <summary>
        /// The remote client takes precedence; with neither client present there is nothing to wait
        /// for and the result is true.
        /// </summary>
        public bool WaitForStop()
        {
            if (client != null)
                return client.WaitForStop();
            if (localClient != null)
                return localClient.WaitForStop();
            return true;
        }

        /// <summary>
        /// Stops the executor before its environments; in remote mode velnoria is null and nothing
        /// happens.
        /// </summary>
        public void StopServer()
        {
            if (velnoria != null)
            {
                velnoria.Stop();
                velnoria.Environment.Stop();
                (velnoria.AnalysisEnvironment as StateMachineEnvironment).Stop();
            }
        }
    }
}
