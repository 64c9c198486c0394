/*
 * Wraps Oasis4i driver calls, which return 0 on success, as bool results for the motion card's
 * lifecycle and logs each failure with an error code. Selecting sets hardware mode 1. Opening
 * falls back to mode 0, logged as simulation, and still reports success. Closing resets the
 * hardware.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Pelmemex.VelnoRia.Wrappers;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.FunctionalControls
{
	public class Oasis4i_Control
	{
		public static bool SelectMotionCard()
		{
			int ok = Oasis4i.OI_SetHardwareMode(1);
			if (ok != 0) 
			{
				ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4I_SETHARDWARE_MODE_FAILED , "Set Oasis4i HW Mode Failed.");
				return false;
			}	
			return true;
		}

		public static bool InitMotionCard()
		{	
			int ok = Oasis4i.OI_Open();	
			if (ok != 0)
			{
				Logger.Log.AppendError(eAcqERROR.OASIS4I_OPEN_INIT_FAILED, "Set Oasis4i HW Open/Init Failed.");

				// Mode 0 is set only after a failed open, and true is returned either way.
				Oasis4i.OI_SetHardwareMode(0);
				Logger.Log.Append("Oasis4i is configured as Simulation mode.");
			}
			return true;
		}

		public static bool CloseMotionCard()
		{
			int ok = Oasis4i.OI_ResetHardware();
			// The one-second wait runs before the status check, on success and failure alike.
			Thread.Sleep(1000);
			if (ok  != 0)
			{
				Logger.Log.AppendError(eAcqERROR.OASIS4I_RESET_HARDWAE_FAILED, "Reset Oasis4i HW Failed.");
				Logger.Log.Append("Reset Oasis4i HW Failed ");
				return false;
			}
			Trace.WriteLine("Oasis4i Card is closed.");
			return true;
		}

		/// <summary>
		/// Gets the velocity scaling factor from the driver version:
		/// 1 for a version 3 driver, otherwise 4.
		/// </summary>
		/// <returns></returns>
		public static int GetAxisPitchTFacter()
		{
			int nVelocityFacter = 4;
			// Twenty spaces size the string to the length passed to the driver.
			string strOasisVer = new string(Convert.ToChar(' '), 20);

			int ok = Oasis4i.OI_GetDriverVersion(ref strOasisVer, 20);
			if (ok == 0)
			{
				if ( strOasisVer.StartsWith("3") )
					nVelocityFacter = 1;
			}
			return nVelocityFacter;
		}	
	}
}
