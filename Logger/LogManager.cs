// Logger: the active log (Log.ActiveLog) holding the contexts, the writers and the active
// activation sections; its configuration is saved and loaded as plain XML.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Logger
{
    /// <summary>
    /// The log owns its contexts, its writers and the set of active sections, all guarded by sync.
    /// The expected order is to configure (LoadConfiguration or Writers), call Start to open the
    /// Startup writers and activate Application, let Write format each line and pass it to every
    /// writer while started, then call Stop to close all writers and clear the sections. Writers
    /// with the RunDirectoryConfigured trigger are not opened by Start.
    /// </summary>
    public class LogManager
    {
        private readonly object sync = new object();
        private readonly List<LogContext> contexts = new List<LogContext>();
        private readonly HashSet<string> activeSections = new HashSet<string>();
        private bool started;

        public List<FileLogWriter> Writers { get; } = new List<FileLogWriter>();

        public LogContext GetContext(string name)
        {
            // Names are compared exactly, and the first match wins; the result is null when no
            // context has that name.
            lock (sync)
                return contexts.Find(c => c.Name == name);
        }

        public void AddContext(LogContext context)
        {
            lock (sync)
            {
                context.Owner = this;
                contexts.Add(context);
            }
        }

        public void EnterActivationSection(string section)
        {
            lock (sync)
                activeSections.Add(section);
        }

        public void ExitActivationSection(string section)
        {
            lock (sync)
                activeSections.Remove(section);
        }

        /// <summary>Opens the writers configured at startup; the Application section is active
        /// until Stop.</summary>
        public void Start()
        {
            lock (sync)
            {
                // A second Start does nothing, so open writers are not opened again.
                if (started)
                    return;
                foreach (FileLogWriter writer in Writers)
                    if (writer.ConfigurationTrigger == LogWriterConfigurationTrigger.Startup)
                        writer.Open(null);
                activeSections.Add(KnownLogActivations.Application);
                started = true;
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                foreach (FileLogWriter writer in Writers)
                    writer.Close();
                // Every section is cleared, including ones entered with EnterActivationSection, so
                // they must be entered again after the next Start.
                activeSections.Clear();
                started = false;
            }
        }

        internal void Write(LogEventLevel level, Enum error, string message, object[] contents)
        {
            StringBuilder line = new StringBuilder();
            // For example, level Error, an enum value X whose number is 3, message "Failed" and
            // contents {"a=1"} give "<time> [Error] Failed | X (3) | a=1".
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(" [").Append(level).Append("] ").Append(message);
            if (error != null)
                line.Append(" | ").Append(error).Append(" (").Append(Convert.ToInt64(error)).Append(")");
            if (contents != null)
                foreach (object content in contents)
                    line.Append(" | ").Append(content);
            Thread thread = Thread.CurrentThread;
            // An unnamed thread is matched by its managed ID as text, so a thread pattern must be
            // "*" or match digits to cover it.
            string threadName = thread.Name ?? thread.ManagedThreadId.ToString();
            // The line is built outside the lock; only the hand-off to the writers is serialized.
            lock (sync)
            {
                // Lines logged before Start or after Stop are dropped.
                if (!started)
                    return;
                foreach (FileLogWriter writer in Writers)
                    writer.Write(line.ToString(), activeSections, threadName);
            }
        }

        /// <summary>
        /// The values are left as objects; Log.AppendHeader prints each one as "Key: value".
        /// </summary>
        public Dictionary<string, object> BuildCommonHeader()
        {
            Process process = Process.GetCurrentProcess();
            Dictionary<string, object> header = new Dictionary<string, object>();
            header.Add("Machine Name", Environment.MachineName);
            header.Add("User Name", Environment.UserName);
            header.Add("Operating System", Environment.OSVersion);
            header.Add("Runtime Version", Environment.Version);
            header.Add("Process ID", process.Id);
            header.Add("Process Start Time", process.StartTime);
            header.Add("Program Directory", AppDomain.CurrentDomain.BaseDirectory);
            header.Add("Working Directory", Environment.CurrentDirectory);
            return header;
        }

        public void SaveConfiguration(string path)
        {
            // Writes the same layout that Load reads. The trigger is saved by its enum name, which
            // Enum.Parse accepts back.
            XElement root = new XElement("LogConfiguration");
            lock (sync)
            {
                foreach (LogContext context in contexts)
                    root.Add(new XElement("Context", new XAttribute("Name", context.Name),
                        context.Patterns.Select(p => new XElement("Pattern", p))));
                foreach (FileLogWriter writer in Writers)
                    root.Add(new XElement("FileLogWriter", new XAttribute("ConfigurationTrigger", writer.ConfigurationTrigger),
                        writer.ActivationSections.Select(s => new XElement("ActivationSection", s)),
                        writer.ThreadActivations.Select(t => new XElement("ThreadActivation", t)),
                        writer.Configurations.Select(c => new XElement("Configuration", new XAttribute("Name", c.Key), c.Value))));
            }
            // XElement copies its content when it is built, so the document is complete before the
            // lock is released and is saved outside it.
            new XDocument(root).Save(path);
        }

        public void LoadConfiguration(string path)
        {
            Load(XDocument.Load(path));
        }

        public void LoadConfigurationFromString(string xml)
        {
            Load(XDocument.Parse(xml));
        }

        /// <summary>Replaces the contexts and writers by those of the document.</summary>
        private void Load(XDocument document)
        {
            // A wrong root throws here, before any state is touched.
            if (document.Root.Name != "LogConfiguration")
                throw new InvalidDataException("Not a log configuration: " + document.Root.Name);
            // Everything is parsed into local lists first, so a parse failure (a missing or
            // unknown ConfigurationTrigger, or a Configuration name repeated in any case) throws
            // before the current contexts and writers are replaced.
            List<LogContext> loadedContexts = new List<LogContext>();
            foreach (XElement element in document.Root.Elements("Context"))
            {
                LogContext context = new LogContext((string)element.Attribute("Name"));
                foreach (XElement pattern in element.Elements("Pattern"))
                    context.Add(pattern.Value);
                loadedContexts.Add(context);
            }
            List<FileLogWriter> loadedWriters = new List<FileLogWriter>();
            foreach (XElement element in document.Root.Elements("FileLogWriter"))
            {
                FileLogWriter writer = new FileLogWriter();
                writer.ConfigurationTrigger = (LogWriterConfigurationTrigger)Enum.Parse(typeof(LogWriterConfigurationTrigger), (string)element.Attribute("ConfigurationTrigger"));
                foreach (XElement section in element.Elements("ActivationSection"))
                    writer.AddActivationSection(section.Value);
                foreach (XElement thread in element.Elements("ThreadActivation"))
                    writer.AddThreadActivation(thread.Value);
                foreach (XElement configuration in element.Elements("Configuration"))
                    writer.Configurations.Add((string)configuration.Attribute("Name"), configuration.Value);
                loadedWriters.Add(writer);
            }
            // AddContext takes sync again; Monitor locks can be re-entered by the same thread, so
            // this does not deadlock. The loaded writers start closed.
            lock (sync)
            {
                contexts.Clear();
                foreach (LogContext context in loadedContexts)
                    AddContext(context);
                Writers.Clear();
                Writers.AddRange(loadedWriters);
            }
        }
    }
}
