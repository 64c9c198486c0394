using System;

namespace ModuleManagement
{
	/// <summary>
	/// When a selection occurs, certain controls have the need to broadcast what was selected
	/// </summary>
	public class SelectionChangedBroadcastEventArgs:EventArgs
	{
		/// <summary>
		/// Protected so derived event args can fill it in; exposed read-only.
		/// </summary>
		protected object  m_oAdditionalInformation;

		public SelectionChangedBroadcastEventArgs()
		{
			m_oAdditionalInformation = null;
		}
		
		public SelectionChangedBroadcastEventArgs(object oAdditionInformation)
		{
			m_oAdditionalInformation = oAdditionInformation;
		}

		public object  AdditionalInformation
		{
			get{return m_oAdditionalInformation;}
		}
	}
}
