// The program's logging library (namespace Logger), written from its callers throughout the
// program. Entries go to plain text files; the configuration is plain XML.
using System;
using System.Collections.Generic;
using System.Text;

namespace Logger
{
    public enum LogEventLevel { Debug, Info, Information, Warning, Error, Critical, Fatal }

    public enum LogWriterConfigurationTrigger { Startup, RunDirectoryConfigured }

    /// <summary>Names of the activation sections the program enters; a writer writes only while
    /// one of its sections is active. Application is active from Start to Stop.</summary>
    public static class KnownLogActivations
    {
        public const string Application = "Application";
        public const string Constructor = "Constructor";
    }

    public static class Log
    {
        public static readonly LogManager ActiveLog = new LogManager();

        /// <summary>Header value that turns its key into a sub-title.</summary>
        public const string HeaderSeparator = "--------------------";

        public static string FormatContent(string name, object value)
        {
            return name + " = " + (value ?? "null");
        }

        public static void Append(string message, params object[] contents)
        {
            ActiveLog.Write(LogEventLevel.Information, null, message, contents);
        }

        public static void Append(LogEventLevel level, string message, params object[] contents)
        {
            ActiveLog.Write(level, null, message, contents);
        }

        public static void Append(LogEventLevel level, Enum error, string message, params object[] contents)
        {
            ActiveLog.Write(level, error, message, contents);
        }

        public static void AppendError(string message, params object[] contents)
        {
            ActiveLog.Write(LogEventLevel.Error, null, message, contents);
        }

        public static void AppendError(Enum error, string message, params object[] contents)
        {
            ActiveLog.Write(LogEventLevel.Error, error, message, contents);
        }

        public static void AppendHeader(string title, Dictionary<string, object> header)
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> item in header)
            {
                if (HeaderSeparator.Equals(item.Value))
                    text.AppendLine(HeaderSeparator + " " + item.Key + " " + HeaderSeparator);
                else
                    text.AppendLine(item.Key + ": " + item.Value);
            }
            AppendHeader(title, text.ToString().TrimEnd());
        }

        public static void AppendHeader(string title, string text)
        {
            ActiveLog.Write(LogEventLevel.Information, null, "==== " + title + " ====" + Environment.NewLine + text, null);
        }
    }
}
