namespace Pelmemex.VelnoRia.RecentFiles
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Diagnostics;

//-------------------------------------------------------------------------
// RecentFilesProvider Class
//-------------------------------------------------------------------------

/// <summary>
/// Defines The RecentFilesProvider class
/// </summary>
public class RecentFilesProvider : Component, IPersistComponentSettings
 {

	RecentFilesListItems recentFilesListItems = null ;
	int textWidth = 40 ;
	int maximumItems = 10 ;
	bool saveSettings = false ;
	string settingsKey = "RecentFilesProvider.SettingsKey" ;
	RecentFilesProviderSettings settings = null ;
	RecentFilesItemClickEventHandler recentFilesItemClickEventHandler = null ;
	RecentFilesRemovedEventHandler recentFilesItemRemovedHandler = null;
	public RecentFilesProvider()
		: base()
	{
		// The list starts at the default limit of 10, because designer-set properties are applied
		// only after construction. The MaximumItems setter resizes it later.
		recentFilesListItems = new RecentFilesListItems(MaximumItems);
	}

	public RecentFilesProvider(IContainer container) : this()
	{
		container.Add(this) ;
	}


	/// <summary>
	/// Releases the unmanaged resources used by the RecentFilesProvider and optionally releases the managed resources.
	/// </summary>
	/// <param name="disposing">
	/// true to release both managed and unmanaged resources; false to release only unmanaged resources.
	/// </param>
	protected override void Dispose(bool disposing)
	{
		// Settings are saved only on an explicit Dispose, never from the finalizer path.
		if(disposing == false) return ;
		
		// The list reaches user settings on dispose only when SaveSettings is true.
		if (saveSettings == true)
			SaveComponentSettings();
		
		base.Dispose(disposing);
	}		

	/// <summary>
	/// The maximum number of characters displayed per RecentFiles item.
	/// </summary>
	/// <value>
	/// An integer that represents the maximum number of characters
	///	to be displayed per RecentFiles item.
	/// </value>
	[Category("Appearance")]
	[Description("Gets or sets the maximum number of characters displayed per RecentFiles item.")]
	[DefaultValue(40)]
	public int TextWidth
	{
		get { return textWidth ; }

		set
		{
			if(value < 0)
			{
				throw new ArgumentOutOfRangeException("TextWidth cannot be less than zero") ;
			}
			
			textWidth = value ;
		}
	}


	/// <summary>
	/// The maximum number of RecentFiles items to be displayed in the list.
	/// </summary>
	/// <value>
	/// An integer that represents the maximum number of RecentFiles items to be displayed in the list.
	/// </value>
	[Category("Appearance")]
	[Description("Gets or sets the maximum number of RecentFiles items to be displayed.")]
	[DefaultValue(10)]
	public int MaximumItems
	{
		get { return maximumItems ; }
		set
		{
			if(value < 0)
			{
				throw new ArgumentOutOfRangeException("MaximumItems cannot be less than zero") ;
			}
			
			maximumItems = value ;

			// In design mode only the field is stored, and the runtime list keeps its current
			// limit.
			if (DesignMode == false)
			{
				recentFilesListItems.MaximumItems = maximumItems;
			}
		}
	}

	/// <summary>
	/// The decoded list of RecentFiles items associated with the component.
	/// </summary>
	/// <value>
	/// An ArrayList that represents the decoded list of RecentFiles items associated with the component.
	/// </value>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public ArrayList Filenames
	{
		get 
		{ 
			// This returns a copy, so changes to the returned ArrayList do not reach the provider.
			return new ArrayList(recentFilesListItems.ToArray()) ; 
		}
		set
		{
			// A null value leaves the list unchanged. A non-string element makes
			// ToArray(typeof(string)) throw before anything is added back.
			if(value == null) return ;

			recentFilesListItems.Clear();
			recentFilesListItems.AddRange((string[])value.ToArray(typeof(string))) ;

		}		
	}


	/// <summary>
	/// Event handler to be called upon click event of a RecentFilesProvider item.
	/// </summary>
	/// <value>
	/// RecentFilesItemClickEventHandler delegate type.
	/// </value>
	/// <seealso cref="RecentFilesItemClickEventHandler">
	/// </seealso>
	/// <seealso cref="RecentFilesItemClickEventArgs">
	/// </seealso>
	[Browsable(false)]
	public RecentFilesItemClickEventHandler RecentFilesItemClickEventHandler
	{
		get { return recentFilesItemClickEventHandler  ; }
		set { recentFilesItemClickEventHandler = value ; }
	}

	/// <summary>
	/// Event handler to be called when a filename is removed in the RecentFilesProvider.
	/// </summary>
	/// <value>
	/// RecentFilesRemovedEventHandler delegate type.
	/// </value>
	/// <seealso cref="RecentFilesRemovedEventHandler">
	/// </seealso>
	/// <seealso cref="RecentFilesRemovedEventArgs">
	/// </seealso>
	[Browsable(false)]
	public RecentFilesRemovedEventHandler RecentFilesItemRemovedHandler
	{
		get { return recentFilesItemRemovedHandler; }
		set { recentFilesItemRemovedHandler = value; }
	}

	/// <summary>
	/// Specifies whether or not to persist the user settings via IPersistComponentSettings interface.
	/// </summary>
	/// <value>
	/// A boolean value that represents whether or not to persist the user settings.
	/// </value>
	[Category("Behavior")]
	[Description("Specifies whether the RecentFilesProvider should persist user settings via IPersistComponentSettings.")]
	[DefaultValue(false)]
	public bool SaveSettings
	{
		get { return saveSettings ; }
		set { saveSettings = value ; }
	}


	/// <summary>
	/// Specifies a string key that uniquely identifies the group that the RecentFilesProvider's settings will be persisted under.
	/// </summary>
	/// <value>
	/// A string object that represents a unique key that will be used to persist the RecentFilesProvider's settings.
	/// </value>
	[Category("Behavior")]
	[Description("Specifies the unique group under which RecentFilesProvider's settings are persisted.")]
	[DefaultValue("RecentFilesProvider.SettingsKey")]
	public string SettingsKey
	{
		get { return settingsKey ; }
		set { settingsKey = value ; }
	}


	/// <summary>
	/// Loads the IPersistComponentSettings implementation of the component.
	/// </summary>
	public void LoadComponentSettings()
	{
		if (DesignMode == true)
			return;
		
		// The list is cleared first, so it stays empty if reading fails.
		recentFilesListItems.Clear();
		
		try
		{
			// Null means the current version's user config holds no value. GetPreviousVersion then
			// reads the value kept by the previously installed version.
			if (Settings.RecentFilesListItems == null)
			{	// current key not found --> read in previous version key
				object items = Settings.GetPreviousVersion("RecentFilesListItems");
				if (items != null)
				{
					ArrayList list = (ArrayList) items;
					if (list != null && list.Count > 0)
						recentFilesListItems.AddRange((string[])list.ToArray(typeof(string)));
				}
			}
			else
				recentFilesListItems.AddRange((string[])Settings.RecentFilesListItems.ToArray(typeof(string)));
		}
		catch (RecentFilesProviderSettingsException)
		{
			ResetUserConfigurationFile();
		}
		catch (Exception)
		{
			ResetUserConfigurationFile();
		}
	}


	/// <summary>
	/// Saves the user settings for the active properties of the RecentFilesProvider component.
	/// </summary>
	public void SaveComponentSettings()
	{
		if (DesignMode == true)
			return;

		// Save failures are ignored, and the in-memory list is kept as it is.
		try
		{
			Settings.RecentFilesListItems = new ArrayList(recentFilesListItems.ToArray());
			
			Settings.Save();
		}
		catch (RecentFilesProviderSettingsException)
		{
		}
		catch
		{
		}
	}


	/// <summary>
	/// Resets the components user settings to their default values.
	/// </summary>
	public void ResetComponentSettings()
	{
		if (DesignMode == true)
			return;
		
		try
		{
			Settings.Reset(); 
		}
		catch (RecentFilesProviderSettingsException)
		{
		}
		catch
		{
		}
		// This reloads after the reset. A corrupted file found here can raise the purge prompt
		// again.
		LoadComponentSettings();
	}


	/// <summary>
	/// Files are deleted, then subdirectories, then the directory itself. Directory.Delete without
	/// the recursive flag throws on a non-empty directory.
	/// </summary>
	private void RemoveDirectory(string directory)
	{
		string[] files = Directory.GetFiles(directory);
		foreach (string s in files)
			File.Delete(s);

		string[] directories = Directory.GetDirectories(directory);     
		foreach (string d in directories)        
			RemoveDirectory(d);   

		Directory.Delete(directory);
	}

	private string GetCompanyDirectory(string directory)
	{
		string outputDirectory = String.Empty;

		string companyName = "Pelmemex";

		if (string.IsNullOrEmpty(directory) == false && Path.GetFileName(directory) != companyName)
		{		
			string parentDirectory = Path.GetDirectoryName(directory);

            outputDirectory = GetCompanyDirectory(parentDirectory);
		}
		else
		{
			outputDirectory = directory;
		}
		return outputDirectory;
	}

	/// <summary>
	/// This is a depth-first search returning the first child named after the version whose parent
	/// folder belongs to this executable. It returns empty when nothing matches.
	/// </summary>
	private string SerachForAssemblyVersionDirectory(string version, string directory)
	{
		string outputDirectory = String.Empty;
		// The settings folder starts with the executable's name, which .NET cuts to 25 characters.
		string exePrefix = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
		exePrefix = exePrefix.Substring(0, Math.Min(exePrefix.Length, 25));

		string[] childDirectories = Directory.GetDirectories(directory);
		foreach (string childDirectory in childDirectories)
		{
			if ((Path.GetFileName(childDirectory) == version && Path.GetFileName(directory).StartsWith(exePrefix, StringComparison.OrdinalIgnoreCase)) == false)
			{                
                outputDirectory = SerachForAssemblyVersionDirectory(version, childDirectory);
				if (string.IsNullOrEmpty(outputDirectory))
					continue;
				else
					break;
			}
			else
			{
				outputDirectory = childDirectory;
				break;
			}
		}
		return outputDirectory;
	}

	private void RemoveCorruptedUserConfig()
	{
		string userConfigPath = Application.LocalUserAppDataPath; 

		string companyDirectory = GetCompanyDirectory(userConfigPath);

		string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
		string assemblyVersionDirectory = SerachForAssemblyVersionDirectory(version, companyDirectory);
		// When no version folder is found, everything under the company directory is deleted.
		if (string.IsNullOrEmpty(assemblyVersionDirectory))
		{
			// remove company directory
			RemoveDirectory(companyDirectory);
		}
		else
		{
			// The parent of the version folder is deleted, which removes every version's settings
			// under it.
			string outputDirectory = Path.GetDirectoryName(assemblyVersionDirectory);
			RemoveDirectory(outputDirectory); 
		}
	}

	private void ResetUserConfigurationFile()
	{
		// Cancel kills the process at once, so nothing after this runs and nothing is saved.
		if ( MessageBox.Show("The recent files list is corrupted!\nDo you want to purge the list and continue running the application?", "Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
		{
			Process.GetCurrentProcess().Kill();
		}

		try
		{
			// Deletion failures are swallowed, and the application continues either way.
			RemoveCorruptedUserConfig();

			// The settings instance is replaced because the old one may hold values loaded before
			// the files were deleted.
			settings = new RecentFilesProviderSettings(this, settingsKey);
		}
		catch
		{
		}
	}

	/// <summary>
	/// This is created on first use with the SettingsKey current at that moment. Changing
	/// SettingsKey afterwards does not affect an existing instance.
	/// </summary>
	RecentFilesProviderSettings Settings
	{ 
		get
		{
			if (settings == null)
			{
				settings = new RecentFilesProviderSettings(this, settingsKey);
			}
			return settings;
		} 
	}

	/// <summary>
	/// Adds a filename to the RecentFilesProvider.
	/// </summary>
	/// <param name="filename">
	/// The filename to be added to the RecentFilesProvider.
	/// </param>
	public void Add(string filename)
	{
		recentFilesListItems.Add(filename);
	}


	/// <summary>
	/// Removes a filename from the RecentFilesProvider.
	/// </summary>
	/// <param name="filename">
	/// The filename to be removed from the RecentFilesProvider.
	/// </param>
	public void Remove(string filename)
	{
		recentFilesListItems.Remove(filename);		
	}


	/// <summary>
	/// Invokes the derived class' RecentFilesItemClicked event handler.
	/// </summary>
	/// <param name="sender">
	/// The object that raised the event. (Ignored)
	/// </param>
	/// <param name="e">
	/// The RecentFilesItemClickEventArgs that contains event data.
	/// </param>
	/// <seealso cref="RecentFilesItemClickEventArgs">
	/// </seealso>
	public virtual void OnRecentFilesItemClick(Object sender, RecentFilesItemClickEventArgs e)
	{
		Add(e.Filename);
	}

	
	/// <summary>
	/// Invokes the derived class' removed OnRecentFilesItemRemoved event handler.
	/// </summary>
	/// <param name="sender">
	/// The object that raised the event. (Ignored)
	/// </param>
	/// <param name="e">
	/// The RecentFilesRemovedEventArgs that contains event data.
	/// </param>
	/// <seealso cref="RecentFilesRemovedEventArgs">
	/// </seealso>
	public virtual void OnRecentFilesRemoved(Object sender, RecentFilesRemovedEventArgs e)
	{ 
		Remove(e.Filename);
	}
}


//-------------------------------------------------------------------------
// RecentFilesItemClickEventArgs Class
//-------------------------------------------------------------------------

/// <summary>
/// Defines The RecentFilesItemClickEventArgs class
/// </summary>
public class RecentFilesItemClickEventArgs
{
	private string filename;

	public RecentFilesItemClickEventArgs(string filename)
	{
		this.filename = filename;
	}

	/// <summary>
	/// A filename associated with a RecentFilesProvider item that was clicked.
	/// </summary>
	/// <value>
	/// A String object that represents the filename RecentFilesItem
	/// that was clicked.
	/// </value>
	public string Filename
	{
		get { return filename ; }
	}
}
}
