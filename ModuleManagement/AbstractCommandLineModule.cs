/*
 * Drives an analysis engine from the command line. A caller first runs LoadEngineModule to find
 * and create the engine and push its starting settings, then InitializeCommandLine to parse and
 * check the arguments, then ProcessCommand to run the chosen work. There are two input modes:
 * exactly three positional arguments (configuration, chip run, output), or named options where one
 * of analysis, annotation or export picks the operation. Every step reports success as a bool and
 * failure text through a ref or out message, and WireTap echoes each status line to the console
 * and, when a log file was given, to that file. State is shared through fields: the parsed
 * arguments, the engine instance, the log file name and the resolved default configuration path.
 */
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using ModuleManagement.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using ModuleManagement.AppXmlReader;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ModuleManagement
{
    /// <summary>
    /// Subclasses can override the virtual steps, such as the operation checks, plate loading and
    /// the default export type. The private steps, such as export, mapping-file loading and the
    /// export checks, cannot be replaced.
    /// </summary>
    public abstract class AbstractCommandLineModule : ICommandLineModule
    {
        /// <summary>
        /// Neither locator nor manager is assigned in this class, but LoadEngineModule dereferences
        /// both, so a subclass must set them before calling it.
        /// </summary>
        protected ModuleManager m_ModuleManager;
        protected ModuleLocator m_ModuleLocator;

        /// <summary>
        /// Both engine fields are set by LoadEngineModule. Nearly every later step calls through
        /// m_EngineModuleInstance.EngineModuleInterface, so LoadEngineModule must succeed before
        /// InitializeCommandLine or ProcessCommand run.
        /// </summary>
        protected ModuleItem m_EngineModuleItem;
        protected ModuleInstance m_EngineModuleInstance;

        /// <summary>
        /// Created by InitializeCommandLine. Every validation and operation method reads options
        /// from it, so calling them first dereferences null.
        /// </summary>
        protected CommandLineArguments arguments;

        /// <summary>
        /// Set only by SetOverWriteFlag, which runs when LoadChipRun is called during an analysis
        /// operation.
        /// </summary>
        protected bool overwrite;

        /// <summary>
        /// Passed to SetAlias together with shortOptionNames. The two arrays line up position by
        /// position and both have 14 entries, so "config" pairs with "cf" and "chiprun" with "c".
        /// An option added to one array must be added at the same index in the other.
        /// </summary>
        protected string[] longOptionNames = new string[] { "analysis",
                                                            "config", 
                                                            "chiprun", 
                                                            "overwrite", 
                                                            "export",
                                                            "output",
                                                            "outputType",
                                                            "annotation",
                                                            "sample",
                                                            "reagent",
                                                            "sampleMapping",
                                                            "reagentMapping",
                                                            "log",
                                                            "passiveDyeUniformityCheck"
                                                        };

        protected string[] shortOptionNames = new string[] { 
                                                            "analysis",
                                                            "cf", 
                                                            "c", 
                                                            "ow", 
                                                            "export",
                                                            "o", 
                                                            "ot",
                                                            "annotation", 
                                                            "s", 
                                                            "r", 
                                                            "sm", 
                                                            "rm", 
                                                            "l",
                                                            "passiveDyeUniformityCheck"
                                                        };

        /// <summary>
        /// Base name used by CheckDefaultAnalysisConfigurationFile to build the default file as
        /// AnalysisConfig\&lt;name&gt;.xml or .xmx. This class keeps its initial value, and it has
        /// no other use here.
        /// </summary>
        protected string analysisFileNameWithoutExtension = String.Empty;

        /// <summary>
        /// Filled only by CheckDefaultAnalysisConfigurationFile and read by
        /// LoadAnalysisConfiguration as the last fallback. Until that check has run it stays empty,
        /// and the fallback then finds no file.
        /// </summary>
        protected string defaultAnalysisConfigurationFile = String.Empty;

        /// <summary>
        /// Empty means WireTap writes to the console only. InitializeCommandLine fills it from the
        /// "log" option.
        /// </summary>
        protected string logFilename = String.Empty;

        /// <summary>
        /// Assigned in LoadEngineModule. GetConfigFilePath and GetSecondaryConfigFilePath both read
        /// it, so they can run only after that assignment.
        /// </summary>
        protected VelnoRiaAppXmlReader m_bxr;

        /// <summary>
        /// export all necessary data
        /// </summary>
        /// <returns></returns> 
        public virtual bool ExportAll(string szInputFile, string szOutputFile)
        {
            // The base version does no work and reports success. It does not route to the private
            // ExportFile, which ProcessCommand uses instead.
            return true;
        }

        public virtual bool LoadEngineModule(string szGUID)
        {
            // Filters are cleared first so filters from an earlier lookup do not narrow this one.
            // The module must match both the given ID and the engine type.
            m_ModuleLocator.ClearFilters();
            m_ModuleLocator.AddFilter(ModuleFilterType.ID, szGUID);
            m_ModuleLocator.AddFilter(ModuleFilterType.ModuleType, ModuleType.Engine);
            m_ModuleLocator.RefreshData();

            // Only the first match is taken. The return value of MoveNext is not checked, so an
            // empty result depends on Current being null to reach the false branch.
            System.Collections.IEnumerator modules = m_ModuleLocator.GetEnumerator();
            modules.MoveNext();
            m_EngineModuleItem = (ModuleItem)modules.Current;
            // Without a matching engine the method returns before any engine instance is created
            // or any settings are pushed.
            if (m_EngineModuleItem == null)
            {
                return false;
            }            

            // The engine is created before the XML reader because the SetData calls below need
            // this instance.
            m_EngineModuleInstance = m_ModuleManager.CreateEngineModule(m_EngineModuleItem);

            //Getting bxr to read xml file
            string strTempPath = Assembly.GetEntryAssembly().Location;
            // The application XML file is expected in the entry assembly's folder. GetParent of
            // the assembly file path gives that folder.
            strTempPath = Directory.GetParent(strTempPath)?.ToString() + "\\Pelmemex.VelnoRia.VelnoRia.App.xml";

            m_bxr = new VelnoRiaAppXmlReader(strTempPath);

            // The registry key is read from the XML and stored in a static property, so it is in
            // place before any later code reads it.
            Pelmemex.VelnoRia.Common.RegistryAccess.ApplicationKey = m_bxr.GetRegistryKey();
            // Both configuration paths are built from algorithm names that m_bxr supplies, so
            // these calls must follow the reader's creation above. InitializeCommandLine may later
            // replace ANALYSIS_CONFIG_FILE with positional argument $0.
            m_EngineModuleInstance.EngineModuleInterface.SetData("ANALYSIS_CONFIG_FILE", ModuleUtility.ModuleGUID(this), GetConfigFilePath());
            m_EngineModuleInstance.EngineModuleInterface.SetData("SECONDARY_ANALYSIS_CONFIG_FILE", ModuleUtility.ModuleGUID(this), GetSecondaryConfigFilePath());
            // send App Version to Algo
            m_EngineModuleInstance.EngineModuleInterface.SetData("Application Version", ModuleUtility.ModuleGUID(this), m_bxr.GetApplicationVersion());

            return true;
        }

        /// <summary>
        /// Builds the path the same way as GetConfigFilePath but appends the secondary algorithm
        /// name from m_bxr. If the second separator search fails, no AnalysisConfig part is added.
        /// </summary>
        protected virtual string GetSecondaryConfigFilePath()
        {
            string slash = "\\";
            // The loop keeps the index of the last backslash, so the Remove below cuts off the
            // final path component (the executable's file name).
            string israpath = System.Windows.Forms.Application.ExecutablePath;
            int inlgth = -1;
            for (int ikk = 0; ikk < israpath.Length; ikk++)
            {
                string ik3 = israpath[ikk].ToString();
                if (slash == ik3)
                {
                    inlgth = ikk;
                }
            }
            if (inlgth >= 0)
            {
                // The count runs from the separator to the end, so the backslash itself is removed
                // as well.
                int ik = israpath.Length - inlgth;
                israpath = israpath.Remove(inlgth, ik);
            }
            // A second pass cuts off one more component, climbing from the executable's folder to
            // its parent.
            inlgth = -1;
            for (int ikk = 0; ikk < israpath.Length; ikk++)
            {
                string ik3 = israpath[ikk].ToString();
                if (slash == ik3)
                {
                    inlgth = ikk;
                }
            }
            if (inlgth >= 0)
            {
                int ik = israpath.Length - inlgth;
                israpath = israpath.Remove(inlgth, ik);
                // AnalysisConfig is added only when the second separator was found. A path with
                // fewer than two backslashes comes back without it.
                israpath = israpath + "\\AnalysisConfig\\" + m_bxr.GetSecondaryAlgorithm();
            }
            return israpath;
        }

        /// <summary>
        /// Strips the executable name and then its folder, then appends AnalysisConfig and the
        /// algorithm name from m_bxr. Example: C:\X\bin\tool.exe loses "\tool.exe", then "\bin",
        /// giving C:\X\AnalysisConfig\&lt;algorithm&gt;. It has to run after LoadEngineModule has
        /// created m_bxr.
        /// </summary>
        protected virtual string GetConfigFilePath()
        {
            string slash = "\\";
            string israpath = System.Windows.Forms.Application.ExecutablePath;
            int inlgth = -1;
            for (int ikk = 0; ikk < israpath.Length; ikk++)
            {
                string ik3 = israpath[ikk].ToString();
                if (slash == ik3)
                {
                    inlgth = ikk;
                }
            }
            if (inlgth >= 0)
            {
                int ik = israpath.Length - inlgth;
                israpath = israpath.Remove(inlgth, ik);
            }
            inlgth = -1;
            for (int ikk = 0; ikk < israpath.Length; ikk++)
            {
                string ik3 = israpath[ikk].ToString();
                if (slash == ik3)
                {
                    inlgth = ikk;
                }
            }
            if (inlgth >= 0)
            {
                int ik = israpath.Length - inlgth;
                israpath = israpath.Remove(inlgth, ik);
                israpath = israpath + "\\AnalysisConfig\\" + m_bxr.GetAlgorithm();
            }
            return israpath;
        }


        /// <summary>
        /// Parses the raw arguments into the shared arguments field, opens logging if "log" was
        /// given, and then validates one of the two modes. The engine instance must already exist
        /// because positional mode writes to it. It returns false with szMessage set on the first
        /// failed check, and later checks are skipped.
        /// </summary>
        public virtual bool InitializeCommandLine(string[] szArguments, out string szMessage)
        {
            bool ret = true;
            szMessage = string.Empty;

            // Every earlier parse is replaced, so options from a previous call do not carry over.
            arguments = new CommandLineArguments(szArguments);
            arguments.SetAlias(longOptionNames, shortOptionNames);

            //Initialize variables
            this.logFilename = arguments["log"];
            // A log file is optional. When one is given, its folder must pass
            // IsValidDirectoryName, or the whole command fails before any other validation runs.
            if (!String.IsNullOrEmpty(logFilename))
            {
                // A bare name such as "run.log" gives an empty directory, which
                // IsValidDirectoryName rejects. The log path must therefore include a folder.
                string path = Path.GetDirectoryName(logFilename);

                ret = this.IsValidDirectoryName(path);
                if (ret)
                {
                    // The folder is created if needed and a start line is written, so the log
                    // exists before the first WireTap call.
                    this.InitializeWireTap(path);
                }
                else
                {
                    szMessage = "Error: Invalid directory name.\n";
                }
            }

            if (ret)
            {
                // Positional arguments take priority. When any are present, named options are not
                // validated here.
                if (arguments.HasPositionArguments)
                {
                    WireTap("Validating position arguments.");
                    // The engine's configuration is updated only when all positional files pass
                    // validation, so a bad $0 never reaches the engine.
                    ret = ValidatePositionArguments(ref szMessage);
                    if (ret)
                    {
                        WireTap("Setting analysis configuration file to engine.");
                        // Position $0 is the analysis configuration file and replaces the one
                        // LoadEngineModule set. Later, LoadChipRun sets ANALYSIS_CONFIG_FILE again
                        // from this same argument when no "config" option is given.
                        if (m_EngineModuleInstance.EngineModuleInterface.SetData("ANALYSIS_CONFIG_FILE", ModuleUtility.ModuleGUID(this), arguments.PositionArguments("$0")) != 0)
                        {
                            szMessage = "Can't set analysis configuration file in engine.";
                            this.WireTap(szMessage);
                            ret = false;
                        }
                    }
                }
                else
                {
                    WireTap("Validating option arguments.");
                    ret = ValidateOptionArguments(ref szMessage);
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs the work chosen by the arguments parsed in InitializeCommandLine. It reads only the
        /// stored arguments field, not szArguments. Each mode chains its steps so the first failure
        /// stops the rest and its message is returned. When named options select none of the three
        /// operations, nothing runs and true is returned.
        /// </summary>
        public virtual bool ProcessCommand(string[] szArguments, out string szMessage)
        {
            bool ret = true;
            szMessage = string.Empty;
            string chiprunFilename = string.Empty;
            string secondFilename = string.Empty;

            // Positional mode always loads, analyzes and exports: $1 is the chip run and $2 the
            // export target.
            if (arguments.HasPositionArguments)
            {
                chiprunFilename = arguments.PositionArguments("$1");
                secondFilename = arguments.PositionArguments("$2");

                // This check resolves defaultAnalysisConfigurationFile. LoadChipRun does not fall
                // back to it in this mode because $0 is used first, but a missing default file
                // still fails the command.
                ret = CheckDefaultAnalysisConfigurationFile(ref szMessage);
                if (ret)
                {
                    ret = LoadChipRun(chiprunFilename, ref szMessage);
                }
                if (ret)
                {
                    ret = this.Analysis(chiprunFilename, ref szMessage);
                }
                if (ret)
                {
                    // Positional mode exports but does not call SaveChipRun, unlike
                    // AnalysisOperation.
                    ret = this.ExportFile(chiprunFilename, secondFilename, ref szMessage);
                }
            }
            else
            {
                // The order of the tests (analysis, then annotation, then export) matches
                // ValidateOptionArguments, so the operation run is always the one that was
                // validated.
                if (!String.IsNullOrEmpty(arguments["analysis"]))
                {
                    chiprunFilename = arguments["chiprun"];
                    ret = this.AnalysisOperation(chiprunFilename, ref szMessage);
                }
                else if (!String.IsNullOrEmpty(arguments["annotation"]))
                {
                    chiprunFilename = arguments["chiprun"];
                    ret = this.AnnotationOperation(chiprunFilename, ref szMessage);
                }
                else if (!String.IsNullOrEmpty(arguments["export"]))
                {
                    chiprunFilename = arguments["chiprun"];
                    secondFilename = arguments["output"];
                    ret = this.ExportOperation(chiprunFilename, secondFilename, ref szMessage);
                }
            }

            return ret;
        }

        /// <summary>
        /// Help goes through WireTap, so it is also written to the log when a log file was set.
        /// </summary>
        public virtual void ShowHelp()
        {
            this.WireTap("Pelmemex command line utility.");

            this.WireTap("Operations:");
            this.WireTap("    -analysis load and analyze a chip run.");
            this.WireTap("    -annotation load sample/reagent definitions to a chip run.");
            this.WireTap("    -export export report for a chip run.");
            this.WireTap("");
            this.WireTap("Other options are required for the operations to work.");
            this.WireTap("Look for User's Guide for details.");
            this.WireTap("");
        }

        /// <summary>
        /// Validates only the first operation found, in the order analysis, annotation, export. If
        /// none is given, it returns true without checking anything.
        /// </summary>
        protected virtual bool ValidateOptionArguments(ref string szMessage)
        {
            bool ret = true;
            if (!String.IsNullOrEmpty(arguments["analysis"]))
            {
                ret = CheckForAnalysisOperation(ref szMessage);
            }
            else if (!String.IsNullOrEmpty(arguments["annotation"]))
            {
                ret = CheckForAnnotationOperation(ref szMessage);
            }
            else if (!String.IsNullOrEmpty(arguments["export"]))
            {
                ret = CheckForExportOperation(ref szMessage);
            }
            return ret;
        }

        /// <summary>
        /// Requires exactly three positional arguments. It checks $0 (configuration) and $1 (chip
        /// run) for a valid folder, a valid name and existence, and $1 must also be named
        /// chiprun.bml. It stops at the first failure.
        /// </summary>
        protected bool ValidatePositionArguments(ref string szMessage)
        {
            int inumberofArgs = arguments.NumberOfPositionArguments;
            bool isSuccess = true;
            // Any count other than three fails. For example, two arguments give "The number of
            // position arguments is not correct."
            if (inumberofArgs == 3)
            {
                // The loop covers only indexes 0 and 1, so the output argument $2 is not validated
                // here.
                for (int index = 0; index < 2; index++)
                {
                    string filename = arguments.PositionArguments("$" + index.ToString());

                    string path = Path.GetDirectoryName(filename);
                    // A file name with no folder part gives an empty path, and the folder check is
                    // skipped rather than failed.
                    if ((isSuccess) && !String.IsNullOrEmpty(path))
                    {
                        if (!IsValidDirectoryName(path))
                        {
                            szMessage = path + " is not a valid directory name.\n";
                            WireTap(szMessage);
                            isSuccess = false;
                            break;
                        }
                    }

                    string name = Path.GetFileName(filename);
                    if ((isSuccess) && index == 1)
                    {
                        // The comparison is case-insensitive: "ChipRun.bml" passes and "run.bml"
                        // fails.
                        if (name.ToLower() != "chiprun.bml")
                        {
                            szMessage = name + " is not a valid chip run file name.\n";
                            WireTap(szMessage);
                            isSuccess = false;
                            break;
                        }
                    }

                    if ((isSuccess) && !String.IsNullOrEmpty(name))
                    {
                        if (!this.IsValidFilename(name))
                        {
                            szMessage = name + " is not a valid file name.\n";
                            WireTap(szMessage);
                            isSuccess = false;
                            break;
                        }
                    }

                    // The file must exist relative to the current directory when no folder was
                    // given. This message is appended to szMessage, while the other checks replace
                    // it.
                    if ((isSuccess) && !File.Exists(filename))
                    {
                        szMessage += "The specified file: " + filename + " does not exist.\n";
                        WireTap("The specified file: " + filename + " does not exist.");
                        isSuccess = false;
                        break;
                    }
                }
            }
            else
            {
                szMessage = "The number of position arguments is not correct.";
                WireTap(szMessage);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Writes one line to the console and, if a log file is set, appends it with a timestamp in
        /// the current culture's general date and time format. The file is opened and closed on
        /// every call, so each line is on disk before the next step runs.
        /// </summary>
        protected void WireTap(string line)
        {
            if (!String.IsNullOrEmpty(logFilename))
            {
                string directoryName = Path.GetDirectoryName(logFilename);

                // The log folder is created on demand, so logging still works if the folder was
                // removed after InitializeWireTap ran.
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                // FileMode.Append creates the file if it does not exist and otherwise adds to its
                // end.
                FileStream fileStream = new FileStream(logFilename, FileMode.Append);
                StreamWriter logFileStreamWriter = new StreamWriter(fileStream);
                logFileStreamWriter.WriteLine("[" + DateTime.Now.ToString("G") + "] " + line);
                logFileStreamWriter.Close();
                fileStream.Close();
            }
            // The console output happens whether or not a log file is set.
            Console.WriteLine(line);
        }

        /// <summary>
        /// Requires the named option to hold a folder that passes IsValidDirectoryName. When
        /// checkDirectoryExistence is true, the folder must also exist. The first failure sets
        /// szMessage, logs it and returns false.
        /// </summary>
        protected bool CheckRequiredDirectoryOption(string option, ref string szMessage, bool checkDirectoryExistence)
        {
            bool isSuccess = true;
            string directoryName = String.Empty;

            directoryName = arguments[option];
            if (String.IsNullOrEmpty(directoryName))
            {
                szMessage = "\"/" + option + "\" option has not been specified.\n";
                WireTap(szMessage);
                isSuccess = false;
            }
            else
            {
                if (!IsValidDirectoryName(directoryName))
                {
                    szMessage = directoryName + " is not a valid directory name.\n";
                    WireTap(szMessage);
                    isSuccess = false;
                }

                if ((isSuccess) && (checkDirectoryExistence))
                {
                    if (!Directory.Exists(directoryName))
                    {
                        // A missing folder is reported with the word "file" in the message.
                        szMessage = "The specified file: " + directoryName + " does not exist.\n";
                        WireTap(szMessage);
                        isSuccess = false;
                    }
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Validates the named option as one file or a comma-separated list of files. Each entry
        /// must have a valid folder (if any) and a valid name, and when checkFileExistence is true
        /// it must also exist. An option that was not given fails immediately.
        /// </summary>
        protected bool CheckRequiredFileOption(string option, ref string szMessage, bool checkFileExistence)
        {
            bool isSuccess = true;
            string filename = String.Empty;

            filename = arguments[option];
            if (String.IsNullOrEmpty(filename))
            {
                szMessage = "\"/" + option + "\" option has not been specified.\n";
                WireTap(szMessage);
                isSuccess = false;
            }
            else
            {
                string[] filenames;
                // Example: "a.plt, b.plt" becomes two entries, while "a.plt" stays one.
                if (filename.Contains(","))
                {
                    filenames = GetFilenames(filename);
                }
                else
                {
                    filenames = new string[] { filename };
                }

                // Each check is skipped once isSuccess is false, and each failure breaks out, so
                // only the first bad entry is reported.
                foreach (string filenameItem in filenames)
                {
                    string path = Path.GetDirectoryName(filenameItem);
                    if ((isSuccess) && !String.IsNullOrEmpty(path))
                    {
                        if (!IsValidDirectoryName(path))
                        {
                            szMessage = path + " is not a valid directory name.\n";
                            WireTap(szMessage);
                            isSuccess = false;
                            break;
                        }
                    }

                    string name = Path.GetFileName(filenameItem);
                    if ((isSuccess) && !string.IsNullOrEmpty(name))
                    {
                        if (!IsValidFilename(name))
                        {
                            szMessage = name + " is not a valid file name.\n";
                            WireTap(szMessage);
                            isSuccess = false;
                            break;
                        }
                    }

                    if ((isSuccess) && checkFileExistence)
                    {
                        if (!File.Exists(filenameItem))
                        {
                            szMessage = "The specified file: " + filenameItem + " does not exist.\n";
                            WireTap(szMessage);
                            isSuccess = false;
                            break;
                        }
                    }
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Splits on commas and trims spaces from each piece. For example, " a.csv ,b.csv" gives
        /// "a.csv" and "b.csv". An empty piece such as the middle one in "a,,b" stays as an empty
        /// string.
        /// </summary>
        protected string[] GetFilenames(string filenamesArgument)
        {
            string[] names = filenamesArgument.Split(',');
            string[] fileNames = new string[names.Length];
            int index = 0;
            foreach (string item in names)
            {
                string temp = string.Empty;
                temp = item.TrimStart();
                temp = temp.TrimEnd();
                fileNames[index++] = temp;
            }
            return fileNames;
        }

        /// <summary>
        /// Returns true when an option outside validOptions is present. The message names
        /// validOptions[0] as the operation, so every caller lists its operation keyword first.
        /// </summary>
        protected bool ArgumentsContainInvalidOptions(string[] validOptions, ref string szMessage)
        {
            bool ret = false;
            if (arguments.ContainsInvalidOptions(validOptions))
            {
                szMessage = validOptions[0] + " operation contains invalid options.\n";
                WireTap(szMessage);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// If "config" is given, it must have a valid folder, a .xml or .xmx extension and a valid
        /// name, and it must exist. If it is absent, the default configuration file under
        /// AnalysisConfig must exist instead, and that check also fills
        /// defaultAnalysisConfigurationFile.
        /// </summary>
        protected bool CheckAnalysisConfigurationFile(ref string szMessage)
        {
            bool isSuccess = true;
            string filename = arguments["config"];
            if (!String.IsNullOrEmpty(filename))
            {
                string path = Path.GetDirectoryName(filename);

                if (!String.IsNullOrEmpty(path))
                {
                    if (!IsValidDirectoryName(path))
                    {
                        szMessage = path + " is not a valid directory name.\n";
                        WireTap(szMessage);
                        isSuccess = false;
                    }
                }

                string ext = Path.GetExtension(filename);
                // The extension test ignores case, so ".XML" passes. A name with no extension
                // gives "", which fails.
                if ((isSuccess) && ext.ToLower() != ".xmx" && ext.ToLower() != ".xml")
                {
                    szMessage = ext + " is not a valid analysis configuration file extension.\n";
                    WireTap(szMessage);
                    isSuccess = false;
                }

                string name = Path.GetFileName(filename);
                if ((isSuccess) && !string.IsNullOrEmpty(name))
                {
                    if (!IsValidFilename(name))
                    {
                        szMessage = name + " is not a valid file name.\n";
                        WireTap(szMessage);
                        isSuccess = false;
                    }
                }

                if ((isSuccess))
                {
                    bool checkFileExistence = true;
                    // CheckRequiredFileOption repeats the folder and name checks and adds the
                    // existence check.
                    isSuccess = CheckRequiredFileOption("config", ref szMessage, checkFileExistence);
                }
            }
            else
            {
                // In option mode this is the only place that resolves
                // defaultAnalysisConfigurationFile, which LoadAnalysisConfiguration later uses
                // when "config" is absent.
                isSuccess = CheckDefaultAnalysisConfigurationFile(ref szMessage);
            }
            return isSuccess;
        }

        /// <summary>
        /// Loads the chip run, analyzes it and saves it back, stopping at the first step that
        /// fails.
        /// </summary>
        protected virtual bool AnalysisOperation(string chiprunFilename, ref string szMessage)
        {
            bool ret = true;
            //Load file
            ret = this.LoadChipRun(chiprunFilename, ref szMessage);

            //Analysis

            if (ret)
            {
                ret = this.Analysis(chiprunFilename, ref szMessage);
            }

            //Save file
            if (ret)
            {
                ret = this.SaveChipRun(chiprunFilename, ref szMessage);
            }

            return ret;

        }

        /// <summary>
        /// Loads the chip run, applies the plate and dispense-mapping files given as options, and
        /// saves. Nothing is saved if any file fails to load.
        /// </summary>
        protected virtual bool AnnotationOperation(string chiprunFilename, ref string szMessage)
        {
            bool ret = this.LoadChipRun(chiprunFilename, ref szMessage);

            if (ret)
            {
                ret = this.LoadPlateMappingFiles(ref szMessage);
            }

            if (ret)
            {
                ret = this.SaveChipRun(chiprunFilename, ref szMessage);
            }

            return ret;
        }

        /// <summary>
        /// Loads the chip run and exports it. The chip run is not saved.
        /// </summary>
        protected virtual bool ExportOperation(string chiprunFilename, string outputFilename, ref string szMessage)
        {
            bool ret = this.LoadChipRun(chiprunFilename, ref szMessage);
            if (ret)
            {
                ret = this.ExportFile(chiprunFilename, outputFilename, ref szMessage);
            }
            return ret;
        }

        /// <summary>
        /// Loads the chip run and writes an end-point conversion into the given folder. The load
        /// must succeed first because ConvertToEndPoint reads the chip run from the engine.
        /// </summary>
        protected virtual bool ConvertToEndPointOperation(string chiprunFilename, string outputDirectoryName, ref string szMessage)
        {
            bool ret = LoadChipRun(chiprunFilename, ref szMessage);
            if (ret)
            {
                ret = this.ConvertToEndPoint(outputDirectoryName, ref szMessage);
            }
            return ret;
        }

        /// <summary>
        /// Pushes the analysis configuration to the engine and then loads the chip run file. It
        /// returns false if either step fails, and szMessage holds the message of the last failure.
        /// </summary>
        protected bool LoadChipRun(string chiprunFilename, ref string szMessage)
        {
            if (!String.IsNullOrEmpty(arguments["analysis"]))
            {
                // The overwrite flag is read only during an analysis operation. Other operations
                // leave the field unchanged.
                this.SetOverWriteFlag(chiprunFilename);
            }

            //Load analysis configuration
            bool ret = this.LoadAnalysisConfiguration(ref szMessage);

            string errorState;
            // The chip run is loaded even if setting the configuration failed, but the false from
            // that step is kept. The engine's error text is added to the message on a load
            // failure.
            if (m_EngineModuleInstance.EngineModuleInterface.LoadFile(chiprunFilename, out errorState) == 0)
            {
                this.WireTap("Chip run load successfully");
            }
            else
            {
                szMessage = "Can't load " + chiprunFilename + ".\n" + errorState;
                WireTap(szMessage);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Example: "Y" or "TRUE" sets overwrite to true, while "n" or a missing option leaves it
        /// false. Other values are rejected earlier by CheckForAnalysisOperation.
        /// </summary>
        private void SetOverWriteFlag(string chiprunFilename)
        {
            string overwriteValue = arguments["overwrite"];
            overwrite = false;

            if (!String.IsNullOrEmpty(overwriteValue))
            {
                overwrite = (overwriteValue.ToLower() == "true" || overwriteValue.ToLower() == "y");
            }
        }

        /// <summary>
        /// Asks the engine to save the loaded chip run. A non-zero engine result is treated as
        /// failure.
        /// </summary>
        protected bool SaveChipRun(string chiprunFilename, ref string szMessage)
        {
            bool ret = true;

            if (ret)
            {
                WireTap("Saving chip run.");
                if (m_EngineModuleInstance.EngineModuleInterface.SaveFile(string.Empty) == 0)
                {
                    WireTap("\nChip run saved successfully.");
                }
                else
                {
                    szMessage = "Chip run save failed.";
                    WireTap(szMessage);
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Picks the configuration file in this order: the "config" option, then positional $0,
        /// then defaultAnalysisConfigurationFile. Example: with no "config" and positional
        /// arguments, $0 is used. In option mode without "config", the default path from validation
        /// is used. If all three are empty, it fails without calling the engine.
        /// </summary>
        protected bool LoadAnalysisConfiguration(ref string szMessage)
        {
            bool ret = true;
            WireTap("Setting analysis configuration file to engine.");
            string configFilename = arguments["config"];

            if (String.IsNullOrEmpty(configFilename) && arguments.HasPositionArguments)
            {
                configFilename = arguments.PositionArguments("$0");
            }
            if (String.IsNullOrEmpty(configFilename))
            {
                configFilename = defaultAnalysisConfigurationFile;
            }
            if (!String.IsNullOrEmpty(configFilename))
            {
                if (m_EngineModuleInstance.EngineModuleInterface.SetData("ANALYSIS_CONFIG_FILE", ModuleUtility.ModuleGUID(this), configFilename) != 0)
                {
                    szMessage = "Can't set analysis configuration file in engine.";
                    this.WireTap(szMessage);
                    ret = false;
                }
            }
            else
            {
                szMessage = "The analysis configuration file does not exist.";
                this.WireTap(szMessage);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns null when the engine reports a non-zero result or the returned object is not a
        /// ChipRun. Callers must test for null.
        /// </summary>
        protected ChipRun GetChipRun()
        {
            object dataObject;
            int result = m_EngineModuleInstance.EngineModuleInterface.GetData("ChipRun Object", ModuleUtility.ModuleGUID(this), out dataObject);
            ChipRun chipRun = null;
            if (result == 0)
            {
                chipRun = dataObject as ChipRun;
            }
            return chipRun;
        }

        /// <summary>
        /// Checks a bare file name, not a path. It must be non-empty and shorter than 260
        /// characters, contain no invalid file-name characters, no ?, * or :, and must not be a
        /// reserved device name.
        /// </summary>
        protected bool IsValidFilename(string filename)
        {
            int MAX_PATH = 260;

            // perform basic sanity checks…
            if ((filename == null) || (filename.Length == 0) ||
            (filename.Length >= MAX_PATH))
                return false;

            // check for illegal characters, wildcards, separator characters, and a 
            // colon (:)
            if (filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            // These characters are rejected explicitly, besides whatever the platform's
            // invalid-character list contains.
            if ((filename.IndexOf('?') >= 0) || (filename.IndexOf('*') >= 0) ||
            (filename.IndexOf(':') >= 0))
                return false;

            // extract file name and check for reserved device names like aux
            string name = Path.GetFileNameWithoutExtension(filename);
            if (name != null)
            {
                // devices are reserved regardless of extension
                name = name.ToUpperInvariant();
            }
            // The extension is removed before the test, so "con.txt" becomes "CON" and is
            // rejected.
            if ((name == "CON") || (name == "PRN") || (name == "AUX") ||
            (name == "NUL"))
                return false;

            bool comport = name.StartsWith("COM");
            bool lptport = name.StartsWith("LPT");

            // Only four-character names with a digit last are rejected. "COM1" and "lpt9.log"
            // fail, while "COM10" and "COMX" pass.
            bool digit = char.IsDigit(((name.Length == 4) ? name[3] : '\0'));

            if (((comport) && (digit)) || ((lptport) && (digit)))
                return false;

            return true;
        }

        /// <summary>
        /// Checks a folder path. It must be non-empty and shorter than 260 characters, contain no
        /// invalid path characters or wildcards, have a colon only as a drive prefix, contain at
        /// least one separator, and not be all spaces.
        /// </summary>
        protected bool IsValidDirectoryName(string directoryName)
        {
            int MAX_PATH = 260;

            // perform basic sanity checks…
            if ((directoryName == null) || (directoryName.Length == 0) ||
            (directoryName.Length >= MAX_PATH))
                return false;
            // check for illegal characters, wildcards, and a 
            // colon (:) anywhere except the 2nd character position
            if (directoryName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            if ((directoryName.IndexOf('?') >= 0) || (directoryName.IndexOf('*') >= 0))
                return false;

            // An optional drive letter and colon, then at least one non-colon character. "C:\data"
            // matches. "C:" and "a:b\c" do not.
            string stringRegex = @"^([a-zA-Z]:)?[^:]+$";

            if (!Regex.IsMatch(directoryName, stringRegex))
            {
                return false;
            }

            // A path with no separator fails. "logs" is rejected and ".\logs" passes, which is why
            // a log file name with no folder fails in InitializeCommandLine.
            if (directoryName.IndexOfAny((new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar })) == -1)
                return false;

            if (directoryName.Trim(new char[] { ' ' }).Length == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Creates the log folder if needed and writes the first timestamped line to the log and
        /// the console. It is called only after the folder has passed IsValidDirectoryName.
        /// </summary>
        private void InitializeWireTap(string directoryName)
        {
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            String execute = "Start command execution.";
            FileStream fileStream = new FileStream(logFilename, FileMode.Append);
            StreamWriter logFileStreamWriter = new StreamWriter(fileStream);
            logFileStreamWriter.WriteLine("[" + DateTime.Now.ToString("G") + "] " + execute);
            logFileStreamWriter.Close();
            fileStream.Close();
            Console.WriteLine(execute);
        }

        /// <summary>
        /// If "chiprun" has a value other than "true", its file name must be chiprun.bml
        /// (case-insensitive). CheckRequiredFileOption then requires the option to exist and point
        /// to an existing file.
        /// </summary>
        protected bool CheckForChipRunOption(ref string szMessage)
        {
            bool isSuccess = true;

            string chiprunFilename = arguments["chiprun"];
            // A value of exactly "true" skips the name test, and the existence check below still
            // runs on it.
            if ((isSuccess) && !string.IsNullOrEmpty(chiprunFilename) && chiprunFilename != "true")
            {
                string name = Path.GetFileName(chiprunFilename);
                if (!string.IsNullOrEmpty(name) && name.ToLower() != "chiprun.bml")
                {
                    szMessage = name + " is not a valid chip run file name.\n";
                    WireTap(szMessage);
                    isSuccess = false;
                }
            }

            if (isSuccess)
            {
                bool checkFileExistence = true;
                isSuccess = this.CheckRequiredFileOption("chiprun", ref szMessage, checkFileExistence);
            }

            return isSuccess;
        }

        /// <summary>
        /// The analysis operation accepts only analysis, chiprun, config, overwrite and log. It
        /// checks the chip run, then the configuration file, then the overwrite value.
        /// </summary>
        protected virtual bool CheckForAnalysisOperation(ref string szMessage)
        {
            bool isSuccess = true;
            string[] validOptions = { "analysis", "chiprun", "config", "overwrite", "log" };

            isSuccess = !this.ArgumentsContainInvalidOptions(validOptions, ref szMessage);
            if (isSuccess)
            {
                isSuccess = this.CheckForChipRunOption(ref szMessage);
            }
            if (isSuccess)
            {
                isSuccess = this.CheckAnalysisConfigurationFile(ref szMessage);
            }

            string overWrite = arguments["overwrite"];
            if ((isSuccess) && !String.IsNullOrEmpty(overWrite))
            {
                string lowerCase = overWrite.ToLower();
                // Accepted values (ignoring case) are y, n and true. For example, "false" or "yes"
                // is rejected.
                if (lowerCase != "y" && lowerCase != "n" && lowerCase != "true")
                {
                    szMessage = "invalid value " + overWrite + " for \"overwrite\" option.\n";
                    WireTap(szMessage);
                    isSuccess = false;
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// The annotation operation needs a valid chip run and at least one of sample or reagent.
        /// Each file option that is given must exist. The configuration check runs last.
        /// </summary>
        protected virtual bool CheckForAnnotationOperation(ref string szMessage)
        {
            bool isSuccess = true;
            string[] validOptions = { "annotation", "chiprun", "sample", "sampleMapping", "reagent", "reagentMapping", "log" };

            isSuccess = !this.ArgumentsContainInvalidOptions(validOptions, ref szMessage);
            if (!isSuccess)
            {
                return false;
            }

            if (isSuccess)
            {
                isSuccess = CheckForChipRunOption(ref szMessage);
            }

            // The mapping options alone are not enough. For example, only sampleMapping fails
            // here.
            if (isSuccess && (String.IsNullOrEmpty(arguments["sample"]) && String.IsNullOrEmpty(arguments["reagent"])))
            {
                szMessage = "At least one of the \"sample\" or \"reagent\" options needs to be specified.\n";
                WireTap(szMessage);
                isSuccess = false;
            }

            bool checkFileExistence = true;
            if (isSuccess && !String.IsNullOrEmpty(arguments["sample"]))
            {
                isSuccess = CheckRequiredFileOption("sample", ref szMessage, checkFileExistence);
            }
            if (isSuccess && !String.IsNullOrEmpty(arguments["sampleMapping"]))
            {
                isSuccess = CheckRequiredFileOption("sampleMapping", ref szMessage, checkFileExistence);
            }
            if (isSuccess && !String.IsNullOrEmpty(arguments["reagent"]))
            {
                isSuccess = CheckRequiredFileOption("reagent", ref szMessage, checkFileExistence);
            }
            if (isSuccess && !String.IsNullOrEmpty(arguments["reagentMapping"]))
            {
                isSuccess = CheckRequiredFileOption("reagentMapping", ref szMessage, checkFileExistence);
            }

            if (isSuccess)
            {
                isSuccess = this.CheckAnalysisConfigurationFile(ref szMessage);
            }
            return isSuccess;
        }

        /// <summary>
        /// The export operation needs a chip run that has already been analyzed, a valid output
        /// name (which need not exist yet), an optional outputType and a usable configuration.
        /// </summary>
        private bool CheckForExportOperation(ref string szMessage)
        {
            bool isSuccess = true;
            string[] validOptions = { "export", "chiprun", "output", "outputType", "log" };

            isSuccess = !ArgumentsContainInvalidOptions(validOptions, ref szMessage);
            if (!isSuccess)
            {
                return false;
            }

            if (isSuccess)
            {
                isSuccess = CheckForChipRunOption(ref szMessage);
            }

            if (isSuccess)
            {
                // The processed-result files are looked for in the chip run's folder. Any one of
                // them counts as analyzed, and the generic failure text is replaced with a hint to
                // run the analysis first.
                string chiprunPath = Path.GetDirectoryName(arguments["chiprun"]);
                isSuccess = this.CheckProcessBinFile(chiprunPath, ref szMessage);
                if (!isSuccess)
                {
                    szMessage = "Error: The chip run has not been analyzed.\nPlease invoke -analysis operation on the chip run, before running the -export operation.\n";
                    WireTap(szMessage);
                }
            }

            if (isSuccess)
            {
                // Existence is not required because the export creates the output file.
                bool checkFileExistence = false;
                isSuccess = this.CheckRequiredFileOption("output", ref szMessage, checkFileExistence);
            }

            String outputType = arguments["outputType"];
            if ((isSuccess) && !String.IsNullOrEmpty(outputType))
            {
                string lowerCase = outputType.ToLower();
                int index = 0;
                // Any integer string passes, for example "7". Otherwise the value must be one of
                // the listed names (ignoring case). GetOutputTypeIndex maps these names to
                // indexes.
                if (!Int32.TryParse(outputType, out index) &&
                    lowerCase != "table" &&
                    lowerCase != "resulttable" &&
                    lowerCase != "detailedtable" &&
                    lowerCase != "summarytable" &&
                    lowerCase != "heatmap" &&
                    lowerCase != "callmap" &&
                    lowerCase != "rawdata" &&
                    lowerCase != "rnd" &&
                    lowerCase != "true")
                {
                    szMessage = "invalid " + outputType + " for \"outputType\" option.\n";
                    WireTap(szMessage);
                    isSuccess = false;
                }
            }

            if (isSuccess)
            {
                isSuccess = this.CheckAnalysisConfigurationFile(ref szMessage);
            }

            return isSuccess;
        }
        /// <summary>
        /// Returns true as soon as one of the five processed-result file names exists in the
        /// folder, and false if none does.
        /// </summary>
        private bool CheckProcessBinFile(string directoryName, ref string szMessage)
        {
            bool isSuccess = false;
            string[] processedFiles = { "ChipRun.Processed.bin", "ChipRun.TM.Processed.bin", "ChipRun.MD.Processed.bin", "ChipRun.GD.Processed.bin", "ChipRun.GP.Processed.bin" };
            foreach (string processedFile in processedFiles)
            {
                if (File.Exists(Path.Combine(directoryName, processedFile)))
                {
                    isSuccess = true;
                    break;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Builds the default configuration path in the AnalysisConfig folder next to the parent of
        /// the assembly's folder. The .xml file is tried before .xmx. On failure the field is left
        /// holding the .xmx path, which the message names.
        /// </summary>
        private bool CheckDefaultAnalysisConfigurationFile(ref string szMessage)
        {
            bool isSuccess = true;
            string innerPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // This takes the parent of the assembly's folder. Example: C:\X\bin\tool.exe gives
            // innerPath C:\X\bin, which becomes C:\X\AnalysisConfig\. A directory with no
            // separator makes index -1, and Substring then throws.
            int index = innerPath.LastIndexOf(Path.DirectorySeparatorChar);
            string outPath = Path.Combine(innerPath.Substring(0, index), "AnalysisConfig") + Path.DirectorySeparatorChar;

            defaultAnalysisConfigurationFile = outPath + analysisFileNameWithoutExtension + ".xml";

            if (!File.Exists(defaultAnalysisConfigurationFile))
            {
                defaultAnalysisConfigurationFile = outPath + analysisFileNameWithoutExtension + ".xmx";
                if (!File.Exists(defaultAnalysisConfigurationFile))
                {
                    szMessage = "The default analysis configuration file: " + defaultAnalysisConfigurationFile + " does not exist.\n";
                    WireTap(szMessage);
                    isSuccess = false;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Checks the convert-to-end-point options: a valid chip run, an outputDirectory that
        /// passes IsValidDirectoryName (it need not exist) and a usable configuration file.
        /// </summary>
        protected virtual bool CheckForConvertToEndPointOperation(ref string szMessage)
        {
            bool isSuccess = true;
            string[] validOptions = { "convertToEndPoint", "chiprun", "outputDirectory", "config", "log" };

            isSuccess = !ArgumentsContainInvalidOptions(validOptions, ref szMessage);
            if (!isSuccess)
            {
                return false;
            }

            if (isSuccess)
            {
                isSuccess = CheckForChipRunOption(ref szMessage);
            }

            if (isSuccess)
            {
                bool checkDirectoryExistence = false;
                isSuccess = CheckRequiredDirectoryOption("outputDirectory", ref szMessage, checkDirectoryExistence);
            }

            if (isSuccess)
            {
                isSuccess = this.CheckAnalysisConfigurationFile(ref szMessage);
            }
            return isSuccess;
        }

        /// <summary>
        /// Runs the engine's analysis on the loaded chip run. It returns false on a non-zero result
        /// or an EngineException. If the engine interface does not implement IEngineAccessAnalysis,
        /// nothing is analyzed and true is returned.
        /// </summary>
        protected bool Analysis(string chiprunFilename, ref string szMessage)
        {
            bool ret = true;

            // The engine is queried for its background-worker setting before the analysis starts.
            NeedBackgroundWorker();

            this.WireTap("The command will analyze the chip run.\nThis may take 5 minutes.");
            IEngineAccessAnalysis engineAccess = m_EngineModuleInstance.EngineModuleInterface as IEngineAccessAnalysis;
            if (engineAccess != null)
            {
                try
                {
                    if (engineAccess.PerformAnalysis() == 0)
                    {
                        this.WireTap("\nChip run analyzed successfully.");
                    }
                    else
                    {
                        szMessage = "Can't analyze the " + chiprunFilename + " file.";
                        this.WireTap(szMessage);
                        ret = false;
                    }
                }
                catch (EngineException ex)
                {
                    // Only EngineException is caught. Here the message is logged but szMessage is
                    // left as it was, and other exception types propagate to the caller.
                    WireTap(ex.Message);
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Applies the files in the order sample, sampleMapping, reagent, reagentMapping, and stops
        /// at the first failure. Each mapping step runs after its plate step, so the container type
        /// it tests is read after that plate was loaded. Options that were not given are skipped as
        /// successes.
        /// </summary>
        private bool LoadPlateMappingFiles(ref string szMessage)
        {
            bool ret = true;
            String optionString = "sample";
            ret = LoadPlateFile(optionString, ref szMessage);

            if (ret)
            {
                optionString = "sampleMapping";
                ret = LoadDispenseMappingFile(optionString, ref szMessage);
            }

            if (ret)
            {
                optionString = "reagent";
                ret = LoadPlateFile(optionString, ref szMessage);
            }

            if (ret)
            {
                optionString = "reagentMapping";
                ret = LoadDispenseMappingFile(optionString, ref szMessage);
            }
            return ret;
        }

        /// <summary>
        /// Loads a sample or reagent definition into the engine's chip run, choosing the loader by
        /// extension: .plt as a plate definition, .csv as CSV. A missing option returns true
        /// without touching the chip run.
        /// </summary>
        protected virtual bool LoadPlateFile(string optionString, ref string szMessage)
        {
            String filename = arguments[optionString];

            if (String.IsNullOrEmpty(filename))
            {
                return true;
            }

            ChipRun chipRun = this.GetChipRun();
            if (chipRun == null)
            {
                szMessage = "Can't get chip run object.";
                WireTap(szMessage);
                return false;
            }

            string extension = Path.GetExtension(filename);
            // The extension comparison is case-sensitive, so "plate.PLT" falls through to the
            // failure branch.
            if (extension == ".plt")
            {
                if (optionString == "sample")
                {
                    this.WireTap("Load Sample Plate Definition file.");
                    if (!chipRun.LoadSampleContainer(filename))
                    {
                        szMessage = "Can't load sample plate definition file.";
                        this.WireTap(szMessage);
                        return false;
                    }
                }
                else if (optionString == "reagent")
                {
                    this.WireTap("Load Reagent Plate Definition file.");
                    if (!chipRun.LoadReagentContainer(filename))
                    {
                        szMessage = "Can't load reagent plate definition file.";
                        this.WireTap(szMessage);
                        return false;
                    }
                }
            }
            else if (extension == ".csv")
            {

                if (optionString == "sample")
                {
                    this.WireTap("Load Sample Definition .csv file.");
                    if (!chipRun.LoadSampleContainerFromCSV(filename))
                    {
                        szMessage = "Can't load sample plate definition file (in .csv).";
                        this.WireTap(szMessage);
                        return false;
                    }
                }
                else if (optionString == "reagent")
                {
                    this.WireTap("Load Sample Definition .csv file.");
                    if (!chipRun.LoadReagentContainerFromCSV(filename))
                    {
                        szMessage = "Can't load sample plate definition file (in .csv).";
                        this.WireTap(szMessage);
                        return false;
                    }
                }
            }
            else
            {
                szMessage = "The specified file does not have \".plt\" or \".csv\" file extensions.";
                this.WireTap(szMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads a sample or reagent dispense mapping (.dsp or .cdsp, case-sensitive) into the chip
        /// run. The extension is checked before the chip run is fetched.
        /// </summary>
        private bool LoadDispenseMappingFile(string optionString, ref string szMessage)
        {
            String filename = arguments[optionString];

            if (String.IsNullOrEmpty(filename))
            {
                return true;
            }

            string extension = Path.GetExtension(filename);
            if ((extension != ".dsp") && (extension != ".cdsp"))
            {
                szMessage = "The specified file does not have \".dsp\" or \".cdsp\" file extensions.";
                this.WireTap(szMessage);
                return false;
            }

            ChipRun chipRun = this.GetChipRun();
            if (chipRun == null)
            {
                szMessage = "Can't get chip run object.";
                WireTap(szMessage);
                return false;
            }

            if (optionString == "sampleMapping")
            {
                // When the sample container is a plate container, the mapping is not loaded and
                // the method still returns true. The reagent branch follows the same rule.
                if (chipRun.sampleContainer.ContainerType != eContainerType.ePlateContainer)
                {
                    this.WireTap("Load Sample Dispense Mapping file.");
                    if (!chipRun.LoadSampleDispenseMapping(filename))
                    {
                        szMessage = "Can't load sample dispense mapping definition (.dsp or .cdsp) file.";
                        this.WireTap(szMessage);
                        return false;
                    }
                }
            }
            else if (optionString == "reagentMapping")
            {
                if (chipRun.reagentContainer.ContainerType != eContainerType.ePlateContainer)
                {
                    this.WireTap("Load Reagent Dispense Mapping file.");
                    if (!chipRun.LoadReagentDispenseMapping(filename))
                    {
                        szMessage = "Can't load reagent dispense mapping definition (.dsp or .cdsp) file.";
                        this.WireTap(szMessage);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Exports through the engine's IEngineExporter. An empty output name skips the export and
        /// returns true. A missing exporter or a non-zero export result fails.
        /// </summary>
        private bool ExportFile(string chiprunFilename, string outputFilename, ref string szMessage)
        {
            bool ret = true;

            if (!String.IsNullOrEmpty(outputFilename))
            {
                IEngineExporter engineExporter = m_EngineModuleInstance.EngineModuleInterface as IEngineExporter;
                if (engineExporter == null)
                {
                    szMessage = "Can't get exporter.";
                    WireTap(szMessage);
                    ret = false;
                }
                if (ret)
                {
                    WireTap("Exporting report.");
                    // The output type option is turned into an engine index just before the
                    // export.
                    int outputTypeIndex = GetOutputTypeIndex();
                    if (engineExporter.ExportAll(chiprunFilename, outputFilename, outputTypeIndex) == 0)
                    {
                        WireTap("Export successful.");
                    }
                    else
                    {
                        szMessage = "Export failed.";
                        WireTap(szMessage);
                        ret = false;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps outputType to an engine index. An empty option gives GetDefaultOutputTypeIndex (2
        /// in the base class). Digits are used as given, and names ignore case: summarytable or
        /// resulttable gives 1; table, detailedtable, heatmap or true gives 2; callmap gives 3;
        /// rawdata gives 4; rnd gives 5.
        /// </summary>
        private int GetOutputTypeIndex()
        {
            int outputTypeIndex = GetDefaultOutputTypeIndex(); //index for heatmap type

            string outputType = arguments["outputType"];

            if (String.IsNullOrEmpty(outputType))
            {
                return outputTypeIndex;
            }

            // A failed TryParse sets outputTypeIndex to 0, so a name not in the list below returns
            // 0 rather than the default. Validation rejects such names before this runs.
            if (!Int32.TryParse(outputType, out outputTypeIndex))
            {
                if ((outputType.ToLower() == "summarytable") || (outputType.ToLower() == "resulttable"))
                {
                    outputTypeIndex = 1;
                }
                else if ((outputType.ToLower() == "table") ||
                   (outputType.ToLower() == "detailedtable") ||
                   (outputType.ToLower() == "heatmap") ||
                   (outputType.ToLower() == "true"))
                {
                    outputTypeIndex = 2;
                }
                else if (outputType.ToLower() == "callmap")
                {
                    outputTypeIndex = 3;
                }
                else if (outputType.ToLower() == "rawdata")
                {
                    outputTypeIndex = 4;
                }
                else if (outputType.ToLower() == "rnd")
                {
                    outputTypeIndex = 5;
                }
            }

            return outputTypeIndex;
        }

        /// <summary>
        /// Subclasses can override this to change the export type used when outputType is absent.
        /// </summary>
        protected virtual int GetDefaultOutputTypeIndex()
        {
            return 2;
        }

        /// <summary>
        /// Converts the loaded chip run into the given folder and logs the result. It reads the
        /// chip run from the engine without a null test, so it relies on LoadChipRun having
        /// succeeded, as ConvertToEndPointOperation ensures.
        /// </summary>
        private bool ConvertToEndPoint(string outputDirectoryName, ref string szMessage)
        {
            this.WireTap("Converting to End Point Chip Run.");
            bool ret = GetChipRun().ConvertToEndPoint(outputDirectoryName, ref szMessage, -1);

            if (ret)
            {
                this.WireTap("Convert to End Point successfully.");
            }
            else
            {
                this.WireTap(szMessage);
            }

            return ret;
        }


        /// <summary>
        /// Asks the engine for a boolean flag. A null reply gives false, and otherwise the boxed
        /// value is returned.
        /// </summary>
        private bool NeedBackgroundWorker()
        {
            object retVal;
            m_EngineModuleInstance.EngineModuleInterface.GetData("RUN_TASK::NeedBackgroundWorker", ModuleUtility.ModuleGUID(this), out retVal);

            if (retVal == null)
                return false;
            // The cast assumes the engine returns a bool. Any other non-null type throws
            // InvalidCastException here.
            bool needBackgroundWorker = (bool)retVal;
            if (!needBackgroundWorker)
            {
                return false;
            }

            if (needBackgroundWorker)
                return true;

            return false;
        }

    }
}
