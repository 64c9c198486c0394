/*
 * Event data carrying the file name of a removed recent-file entry, fixed at construction.
 */
using System;

namespace Pelmemex.VelnoRia.RecentFiles
{
	public class RecentFilesRemovedEventArgs : EventArgs
	{
		private string filename;

		public string Filename
		{
			get
			{
				return this.filename;
			}
		}

		public RecentFilesRemovedEventArgs(string filename)
		{
			this.filename = filename;
		}
	}
}
