// The program's folders and files, written from their callers. The application folder is the
// parent of the working folder (the program starts in <application>\bin), as
// SystemConfigManager also takes it; every other path is derived from it on each read.
using System.IO;

namespace Pelmemex.VelnoRia.Common
{
    /// <summary>Folders of the application and of its data.</summary>
    public static class DATA_FILE_PATH
    {
        static string applicationFolderPath;
        static string applicationProgramFolderPath;

        /// <summary>The application folder, e.g. c:\Acquisition; by default the parent of the working folder.</summary>
        public static string ApplicationFolderPath
        {
            get { if (applicationFolderPath == null) InitAppDirectories(); return applicationFolderPath; }
            set { applicationFolderPath = value; }
        }

        /// <summary>The program folder, e.g. c:\Acquisition\bin; by default the working folder.</summary>
        public static string ApplicationProgramFolderPath
        {
            get { if (applicationProgramFolderPath == null) InitAppDirectories(); return applicationProgramFolderPath; }
            set { applicationProgramFolderPath = value; }
        }

        /// <summary>Takes the application folder from the working folder and creates the data folders.</summary>
        public static void InitAppDirectories()
        {
            string bin = Directory.GetCurrentDirectory();
            applicationProgramFolderPath = bin;
            applicationFolderPath = (Directory.GetParent(bin) ?? new DirectoryInfo(bin)).FullName;
            Directory.CreateDirectory(DataFilePath);
            Directory.CreateDirectory(ImageDataPath);
            Directory.CreateDirectory(CalibrationDataPath);
        }

        static string Folder(params string[] parts) =>
            Path.Combine(ApplicationFolderPath, Path.Combine(parts)) + Path.DirectorySeparatorChar;

        /// <summary>Default folder of captured data; ends with a separator.</summary>
        public static string DataFilePath => Folder("Data");
        /// <summary>Folder of raw images; ends with a separator.</summary>
        public static string ImageDataPath => Folder("Data", "Images");
        /// <summary>Folder of calibration images; ends with a separator.</summary>
        public static string CalibrationDataPath => Folder("Data", "Calibration");
        public static string AnalysisConfigDirectory => Path.Combine(ApplicationFolderPath, "AnalysisConfig");
        public static string DefaultGenoTypeLabelDirectory => Path.Combine(ApplicationFolderPath, "GenoTypeLabels");
        public static string DefaultReportTemplateDirectory => Path.Combine(ApplicationFolderPath, "ReportTemplates");
        public static string DefaultReportTemplateCss => Path.Combine(DefaultReportTemplateDirectory, "ChipPrepReportTemplate.css");

        public const string ChipRunFileNameWithoutPath = "ChipRun.bml";
        public const string ChipRunRecoveryFileNameWithoutPath = "ChipRunRecovery.bml";
        public const string ChipRunRecoveryXMLFileNameWithoutPath = "ChipRunRecovery.xml";
        public static string ChipRunFileName => Path.Combine(DataFilePath, ChipRunFileNameWithoutPath);

        /// <summary>Creates a project folder, with its "Data" image folder and its "Calibration" folder when asked.</summary>
        public static void CreateUserDefinedProjectFolders(string projectFolder, bool createDataFolder, bool createCalibrationFolder)
        {
            Directory.CreateDirectory(projectFolder);
            if (createDataFolder)
                Directory.CreateDirectory(Path.Combine(projectFolder, "Data"));
            if (createCalibrationFolder)
                Directory.CreateDirectory(Path.Combine(projectFolder, "Calibration"));
        }
    }

    /// <summary>Configuration files read at start: system XML, log configuration, chemistry, chip
    /// definitions, the state-machine transition tables.</summary>
    public static class XML_FILE_PATH
    {
        /// <summary>Takes the application folder from the working folder and creates the log folder.</summary>
        public static void InitAppDirectories()
        {
            DATA_FILE_PATH.InitAppDirectories();
            Directory.CreateDirectory(LogPrefixPath);
        }

        static string App => DATA_FILE_PATH.ApplicationFolderPath;

        public static string LogPrefixPath => Path.Combine(App, "Log");
        /// <summary>The log folder, ending with a separator: callers append a file name to it.</summary>
        public static string LogFilePathName => LogPrefixPath + Path.DirectorySeparatorChar;

        public static string ConfigPrefixPath => Path.Combine(App, "SystemConfig");
        public static string strLogConfigXmlfile => Path.Combine(ConfigPrefixPath, "LogConfig.xml");
        public static string strSystemXmlFile => Path.Combine(ConfigPrefixPath, "SystemConfig.xml");
        public const string strSystemXmlRoot = "SysConfig_XML";
        public static string strSystemXmlFile_LastGoodOne => Path.Combine(ConfigPrefixPath, "SystemConfig_LastGoodOne.xml");
        public static string strSystemUserRegistryFile => Path.Combine(ConfigPrefixPath, "SystemUser.reg");
        public static string strSystemTCCalFile => Path.Combine(ConfigPrefixPath, "TCCalibration.xml");
        public static string OasisFifthAxisRampFile => Path.Combine(ConfigPrefixPath, "OasisFifthAxisRamp.xml");

        public static string ChipDefinitionsPath => Path.Combine(App, "ChipDefinitions");
        public static string AppDataPath => Path.Combine(App, "AppData");
        public static string strAppDataXmlfile => Path.Combine(AppDataPath, "AppData.xml");

        // The state-machine transition tables, one per device controller.
        static string Table(string name) => Path.Combine(Path.Combine(ConfigPrefixPath, "StateMachine"), name + ".xml");
        public static string BarcodeXmlFile => Table("Barcode");
        public static string EmissionFilterXmlFile => Table("EmissionFilter");
        public static string EmissionShutterXmlFile => Table("EmissionShutter");
        public static string ExcitationFilterXmlFile => Table("ExcitationFilter");
        public static string ExcitationShutterXmlFile => Table("ExcitationShutter");
        public static string GripperXmlFile => Table("Gripper");
        public static string ImageCaptureXmlFile => Table("ImageCapture");
        public static string LightSourceXmlFile => Table("LightSource");
        public static string ThermoCyclerXmlFile => Table("ThermoCycler");
        public static string TransferXmlFile => Table("Transfer");
        public static string VacuumChuckXmlFile => Table("VacuumChuck");
        public static string ZStageXmlFile => Table("ZStage");
    }

    /// <summary>Folders the user writes into: genotype label files and project settings.</summary>
    public static class DATACOLLECTION_WRITTABLE_FILE_PATH
    {
        static string Folder(string name) =>
            Directory.CreateDirectory(Path.Combine(DATA_FILE_PATH.ApplicationFolderPath, name)).FullName;

        public static string GenoTypeLabelPath => Folder("GenoTypeLabels");
        public static string ProjectSettingsPath => Folder("ProjectSettings");
    }
}
