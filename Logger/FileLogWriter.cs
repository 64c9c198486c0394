// Logger: a writer to one text file. Configurations: Path, AlternatePath (used when Path cannot be
// opened) and Mode ("overwrite" empties the file, otherwise entries are appended), with the tokens
// %%PROCESSID%%, %%DATETIME:format%% and %%CHIPRUNPATH%% replaced when the file is opened.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Logger
{
    /// <summary>
    /// Writes log lines to one text file chosen from Configurations. LogManager drives it in order:
    /// Open when the log starts or a run directory is known, then Write for every line, then Close.
    /// Open tries Path first and then AlternatePath, and keeps the first one that opens. Write
    /// drops a line unless the file is open, one of the writer's activation sections is active, and
    /// the current thread matches one of its thread patterns. A writer with no sections or no
    /// thread patterns therefore writes nothing.
    /// </summary>
    public class FileLogWriter
    {
        public Dictionary<string, string> Configurations { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public LogWriterConfigurationTrigger ConfigurationTrigger { get; set; }
        internal readonly List<string> ActivationSections = new List<string>();
        internal readonly List<string> ThreadActivations = new List<string>();
        /// <summary>
        /// Null while closed; Write and Close both test for null, so calling them before Open or
        /// after a failed Open does nothing.
        /// </summary>
        private StreamWriter stream;

        public void AddActivationSection(string section)
        {
            ActivationSections.Add(section);
        }

        public void AddThreadActivation(string threadPattern)
        {
            ThreadActivations.Add(threadPattern);
        }

        /// <summary>Opens the file; a path naming %%CHIPRUNPATH%% stays closed while no run
        /// directory is known.</summary>
        internal void Open(string runDirectory)
        {
            string mode;
            Configurations.TryGetValue("Mode", out mode);
            // A missing Mode leaves mode null, which gives Append; "Overwrite" in any case gives
            // Create, which empties the file.
            FileMode fileMode = string.Equals(mode, "overwrite", StringComparison.OrdinalIgnoreCase) ? FileMode.Create : FileMode.Append;
            foreach (string key in new[] { "Path", "AlternatePath" })
            {
                string path;
                if (!Configurations.TryGetValue(key, out path))
                    continue;
                if (path.Contains("%%CHIPRUNPATH%%"))
                {
                    // Returning here also skips AlternatePath, so the writer stays closed until
                    // Open is called again with a run directory.
                    if (runDirectory == null)
                        return;
                    path = path.Replace("%%CHIPRUNPATH%%", runDirectory);
                }
                path = path.Replace("%%PROCESSID%%", Process.GetCurrentProcess().Id.ToString());
                // The lazy group takes each token separately, so
                // "log_%%DATETIME:yyyyMMdd%%_%%DATETIME:HHmm%%.txt" has both tokens replaced by
                // the current time in their own formats.
                path = Regex.Replace(path, "%%DATETIME:(.*?)%%", m => DateTime.Now.ToString(m.Groups[1].Value));
                try
                {
                    string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                    Directory.CreateDirectory(folder);
                    // FileShare.Read lets other programs read the file while it is open, and
                    // AutoFlush puts each line on disk as soon as it is written.
                    stream = new StreamWriter(new FileStream(path, fileMode, FileAccess.Write, FileShare.Read)) { AutoFlush = true };
                    return;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        internal void Write(string line, HashSet<string> activeSections, string threadName)
        {
            if (stream != null && ActivationSections.Exists(activeSections.Contains)
                && ThreadActivations.Exists(p => LogContext.Matches(p, threadName)))
                stream.WriteLine(line);
        }

        internal void Close()
        {
            if (stream != null)
                stream.Dispose();
            // Clearing the field makes later writes do nothing and lets a later Open reopen the
            // file.
            stream = null;
        }
    }
}
