/*
 * Keeps the recent files list as one user-scoped ArrayList setting named RecentFilesListItems. Any
 * failure to read or write it is wrapped in RecentFilesProviderSettingsException, keeping the
 * original exception as the inner one.
 */
namespace Pelmemex.VelnoRia.RecentFiles
{

using System;
using System.Configuration;
using System.ComponentModel;
using System.Collections;

/// <summary>
/// Persists the recent files list in the user settings.
/// </summary>
public class RecentFilesProviderSettings : ApplicationSettingsBase
{	

	public RecentFilesProviderSettings(IComponent owner, string settingsKey) : base(owner, settingsKey)
	{		
	}

	[UserScopedSetting()]
	public ArrayList RecentFilesListItems
	{
		get{ 
			try
			{
				// A stored value that is not an ArrayList raises InvalidCastException, which the
				// catch below also wraps; a null value passes the cast and is returned as null.
				return (ArrayList) this["RecentFilesListItems"]; 
			}
			catch (Exception e)
			{				
				throw new RecentFilesProviderSettingsException("RecentFilesListItems deserialization error has occurred", e);
			}
		}
		set{
			try
			{
				this["RecentFilesListItems"] = value;
			}
			catch (Exception e)
			{
				throw new RecentFilesProviderSettingsException("RecentFilesListItems setter error has occurred", e);
			}
		}
	}
}


public class RecentFilesProviderSettingsException: Exception
{
	public RecentFilesProviderSettingsException(string message, Exception innerException) : base(message, innerException){}
}
}
