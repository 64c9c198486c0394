/*
 * Holds the data-export options and the post-export command settings in fields. It loads all of
 * them from the registry through RegistryAccess when an instance is constructed, and each property
 * setter writes its value back at once. Every flag except UserDefined is stored as the text "True"
 * or "False". When read back, any stored text other than exactly "True" clears the flag. The four
 * post-export command values use key names taken from a private enum rather than
 * RegistryAccess.DataExportKeys, and every read or write of the command path also recomputes and
 * stores a starting directory under RegistryAccess.ExportCommandDirectory.
 */
namespace Pelmemex.VelnoRia.Common
{
using System;
using System.IO;

/// <summary>
/// Data export preferences, persisted in the registry.
/// </summary>

public class ExportDataPrefs
{
    /// <summary>
    /// Enum.GetName turns these member names into the registry value names for the post-export
    /// command settings, so renaming a member changes which registry value is read and written.
    /// </summary>
    private enum UsePostExportCommandKeys
    {
    	UsePostExportCommand,
    	CommandFilePath,
    	Arguments,
		PromptForConfirmation,
    }
	/// <summary>
	/// For fields that ReadFromRegistry loads through a checked GetValue call, these initial values
	/// stay in place when the lookup returns false.
	/// </summary>
	private bool userDefined = false;
	private string exportUserPath = string.Empty;
	private bool exportComments = false;
	private bool exportSRInletToPlateMappings = false;
	private bool exportMarkUserPassFail = false;
	private bool exportFailForLowQuality = false;
	private bool exportReagentReferenceCount = false;
	private bool exportAllAnalysisParameters = false;
	private bool exportHetRatio = false;

	private bool usePostExportCommand = false;
	private string commandFilePath = string.Empty;
	private string arguments = string.Empty;
	private string exportCommand = string.Empty;
	/// <summary>
	/// This flag starts true, unlike the export flags above, so confirmation stays on when no
	/// PromptForConfirmation value is stored.
	/// </summary>
	private bool promptForConfirmation = true;

	/// <summary>
	/// Fallback for initialDirectory when the post-export command is off or has no path.
	/// </summary>
	private string defaultPath = XML_FILE_PATH.AppDataPath;
	private string initialDirectory = string.Empty;

	public ExportDataPrefs()
	{
		// Loading here also writes the export command directory, because ReadFromRegistry ends its
		// command-path step by calling UpdateInitialDirectoryToRegistry.
		ReadFromRegistry();
	}

	public bool UserDefined
	{
		get{ return userDefined; }
		set{ 
			userDefined = value; 
			// Stored as a bool rather than as "True"/"False" text; ReadFromRegistry reads it back
			// with a bool ref argument, so both sides must keep the same form.
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.UserDefined.ToString(), userDefined );
		}
	}

	public string ExportUserPath
	{
		get{ return exportUserPath; }
		set{ exportUserPath = value;
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.UserExportPath.ToString(),
				exportUserPath ); }
	}

	public bool ExportComments
	{
		get{ return exportComments; }
		set{ 
			exportComments = value; 
			// ReadFromRegistry compares the stored text against exactly "True", so this literal
			// and that comparison must stay in step.
			string str = (exportComments == true )?"True":"False";
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportComments.ToString(), str );
		}
	}

	/// <summary>
	/// Starts true, unlike the other export flags, so SR plate info stays enabled when no
	/// ExportSRPlateInfo value is stored.
	/// </summary>
	bool exportSRPlateInfor = true;
	public bool ExportSRPlateInfor
	{
		get { return exportSRPlateInfor; }
		set 
		{
			exportSRPlateInfor = value;
			string str = (exportSRPlateInfor == true) ? "True" : "False";
			RegistryAccess.SetValue(RegistryAccess.DataExportKeys.ExportSRPlateInfo.ToString(), str);
		}
	}

	public bool ExportSRInletToPlateMappings
	{
		get{ return exportSRInletToPlateMappings; }
		set{ 
            exportSRInletToPlateMappings = value; 
			string str = (exportSRInletToPlateMappings == true)?"True":"False";
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportSRInletToPlateMappings.ToString(), str );
		}
	}

	public bool ExportMarkUserPassFail
	{
		get{ return exportMarkUserPassFail; }
		set{ 
			exportMarkUserPassFail = value;
			string str = (exportMarkUserPassFail == true )?"True":"False"; 
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportMarkUserPassFail.ToString(), str );
		}
	}

	public bool ExportFailforLowQuality
	{
		get{ return exportFailForLowQuality; }
		set{ 
			exportFailForLowQuality = value; 
			string str = (exportFailForLowQuality == true)?"True":"False";
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportFailForLowQuality.ToString(), str );
		}
	}

	public bool ExportReagentReferenceCount
	{
		get{ return exportReagentReferenceCount; }
		set{ 
			exportReagentReferenceCount = value;
			string str = (exportReagentReferenceCount == true )?"True":"False";
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportReagentReferenceCount.ToString(), str );
		}
	}

	public bool ExportAllAnalysisParameters
	{
		get{ return exportAllAnalysisParameters; }
		set{ 
			exportAllAnalysisParameters = value; 
			string str = (exportAllAnalysisParameters == true)?"True":"False";
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportAllAnalysisParameters.ToString(), str );
		}
	}

	public bool ExportHetRatio
	{
		get{ return exportHetRatio; }
		set{ 
			exportHetRatio = value;
			string str = (exportHetRatio == true)?"True":"False";
			RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportHetRatio.ToString(), str );
		}
	}

	public bool UsePostExportCommand
	{
		get { return usePostExportCommand; }
		set
		{
			// This setter does not call UpdateInitialDirectoryToRegistry, so the stored directory
			// reflects the new flag only after the next CommandFilePath set, ReadFromRegistry or
			// WriteToRegistry.
			usePostExportCommand = value;
			// The value name is the enum member name "UsePostExportCommand", not a DataExportKeys
			// entry.
			string key = Enum.GetName(typeof(UsePostExportCommandKeys), 
				UsePostExportCommandKeys.UsePostExportCommand);
			string str = (usePostExportCommand == true)?"True":"False";
			RegistryAccess.SetValue(key, str);
		}
	}

	public string CommandFilePath
	{
		get { return commandFilePath; }
		set
		{
			commandFilePath = value;
			RegistryAccess.SetValue(Enum.GetName(typeof(UsePostExportCommandKeys), 
				UsePostExportCommandKeys.CommandFilePath), commandFilePath);
			// Recomputes the stored directory from the new path. For example, "C:\Tools\post.bat"
			// with the command enabled gives "C:\Tools".
			UpdateInitialDirectoryToRegistry();
		}
	}

	public string Arguments
	{
		get { return arguments; }
		set
		{
			arguments = value; 
			RegistryAccess.SetValue(Enum.GetName(typeof(UsePostExportCommandKeys), 
				UsePostExportCommandKeys.Arguments), arguments);
		}
	}

	public string ExportCommand
	{
		get 
		{
			// Rebuilt on every read by joining the path and the arguments with one space. For
			// example, "C:\Tools\post.bat" and "-q out.csv" give "C:\Tools\post.bat -q out.csv",
			// and empty arguments leave a trailing space.
			exportCommand = commandFilePath + " " + arguments;
			return exportCommand; 
		}
	}

	public bool PromptForConfirmation
	{
		get { return promptForConfirmation; }
		set
		{
			promptForConfirmation = value;
			string key = Enum.GetName(typeof(UsePostExportCommandKeys),
				UsePostExportCommandKeys.PromptForConfirmation);
			string str = (promptForConfirmation == true) ? "True" : "False";
			RegistryAccess.SetValue(key, str);
		}
	}

	public void ReadFromRegistry()
	{
		// The return value of these two reads is not checked, unlike the flag reads below.
		RegistryAccess.GetValue( RegistryAccess.DataExportKeys.UserDefined.ToString(), 
			ref userDefined );

		RegistryAccess.GetValue( RegistryAccess.DataExportKeys.UserExportPath.ToString(), 
			ref exportUserPath );

		string regVal = string.Empty;
		if( RegistryAccess.GetValue(RegistryAccess.DataExportKeys.ExportComments.ToString(), 
			ref regVal) == true )	
			exportComments = ( regVal == "True")?true:false;

		if (RegistryAccess.GetValue(RegistryAccess.DataExportKeys.ExportSRPlateInfo.ToString(),
			ref regVal) == true)
			exportSRPlateInfor = (regVal == "True") ? true : false;

		if( RegistryAccess.GetValue(RegistryAccess.DataExportKeys.ExportSRInletToPlateMappings.ToString(), 
			ref regVal) == true )	
			exportSRInletToPlateMappings = ( regVal == "True")?true:false;

		if( RegistryAccess.GetValue(RegistryAccess.DataExportKeys.ExportMarkUserPassFail.ToString(), 
			ref regVal) == true )	
			exportMarkUserPassFail = (regVal == "True")?true:false;

		if( RegistryAccess.GetValue(RegistryAccess.DataExportKeys.ExportFailForLowQuality.ToString(), 
			ref regVal) == true )	
			exportFailForLowQuality = (regVal == "True")?true:false;

		if( RegistryAccess.GetValue(RegistryAccess.DataExportKeys.ExportReagentReferenceCount.ToString(), 
			ref regVal) == true )	
			exportReagentReferenceCount = (regVal == "True")?true:false;

		if( RegistryAccess.GetValue( RegistryAccess.DataExportKeys.ExportAllAnalysisParameters.ToString(), 
			ref regVal) == true )	
			exportAllAnalysisParameters = (regVal == "True")?true:false;

		if( RegistryAccess.GetValue( RegistryAccess.DataExportKeys.ExportHetRatio.ToString(), 
			ref regVal) == true )	
			exportHetRatio = (regVal == "True")?true:false;

		// The buffer is cleared before each post-export read, so the command path and arguments
		// fields receive only text returned by that key's lookup.
		regVal = string.Empty;
		if(RegistryAccess.GetValue(Enum.GetName(typeof(UsePostExportCommandKeys), 
			UsePostExportCommandKeys.UsePostExportCommand), 
			ref regVal) == true)
			usePostExportCommand = (regVal == "True")?true:false;

		regVal = string.Empty;
		if(RegistryAccess.GetValue(Enum.GetName(typeof(UsePostExportCommandKeys), 
			UsePostExportCommandKeys.CommandFilePath), 
			ref regVal) == true)
			commandFilePath = regVal;
		// Runs after usePostExportCommand and commandFilePath are loaded, because it derives the
		// directory from both. Moving it earlier would compute the directory from their initial
		// values.
		UpdateInitialDirectoryToRegistry();

		regVal = string.Empty;
		if(RegistryAccess.GetValue(Enum.GetName(typeof(UsePostExportCommandKeys), 
			UsePostExportCommandKeys.Arguments), 
			ref regVal) == true)
			arguments = regVal;

		regVal = string.Empty;
		if(RegistryAccess.GetValue(Enum.GetName(typeof(UsePostExportCommandKeys),
			UsePostExportCommandKeys.PromptForConfirmation), 
			ref regVal) == true)
			promptForConfirmation = (regVal == "True") ? true : false;
    }

	/// <summary>
	/// Writes every field back under the same key names and in the same forms as the setters, so a
	/// following ReadFromRegistry restores the same state. It also refreshes the export command
	/// directory.
	/// </summary>
	public void WriteToRegistry()
	{
		RegistryAccess.SetValue(RegistryAccess.DataExportKeys.UserDefined.ToString(), userDefined);

		RegistryAccess.SetValue(RegistryAccess.DataExportKeys.UserExportPath.ToString(), 
			exportUserPath);
	
		RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportComments.ToString() , 
			(exportComments == true)?"True":"False");

		RegistryAccess.SetValue(RegistryAccess.DataExportKeys.ExportSRPlateInfo.ToString(),
			(exportSRPlateInfor == true) ? "True" : "False");

		RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportSRInletToPlateMappings.ToString() , 
			(exportSRInletToPlateMappings == true)?"True":"False");

		RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportMarkUserPassFail.ToString() , 
			(exportMarkUserPassFail == true)?"True":"False");

		RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportFailForLowQuality.ToString() , 
			(exportFailForLowQuality == true)?"True":"False");

		RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportReagentReferenceCount.ToString() , 
			(exportReagentReferenceCount == true)?"True":"False");

		RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportAllAnalysisParameters.ToString() , 
			(exportAllAnalysisParameters == true)?"True":"False");

		RegistryAccess.SetValue( RegistryAccess.DataExportKeys.ExportHetRatio.ToString() , 
			(exportHetRatio == true)?"True":"False");

		string key = Enum.GetName(typeof(UsePostExportCommandKeys), 
			UsePostExportCommandKeys.UsePostExportCommand);
		if (usePostExportCommand)
			RegistryAccess.SetValue(key, "True");
		else
			RegistryAccess.SetValue(key, "False");

		key = Enum.GetName(typeof(UsePostExportCommandKeys), 
				UsePostExportCommandKeys.CommandFilePath);
		RegistryAccess.SetValue(key, commandFilePath);
		UpdateInitialDirectoryToRegistry();

		key = Enum.GetName(typeof(UsePostExportCommandKeys), 
				UsePostExportCommandKeys.Arguments);
		RegistryAccess.SetValue(key, arguments);

		key = Enum.GetName(typeof(UsePostExportCommandKeys), 
			UsePostExportCommandKeys.PromptForConfirmation);
		if (promptForConfirmation)
			RegistryAccess.SetValue(key, "True");
		else
			RegistryAccess.SetValue(key, "False");
	}

	/// <summary>
	/// Uses the command file's folder only when the command is enabled and has a path; otherwise it
	/// uses defaultPath. For example, enabled with "D:\scripts\run.cmd" gives "D:\scripts", and
	/// disabled gives defaultPath. The result is written to the registry on every call.
	/// </summary>
	private void UpdateInitialDirectoryToRegistry()
	{
		initialDirectory = (usePostExportCommand == true && !String.IsNullOrEmpty(commandFilePath)) ? 
							Path.GetDirectoryName(commandFilePath) : defaultPath;
		RegistryAccess.SetValue(RegistryAccess.ExportCommandDirectory, initialDirectory);
	}
}
}
