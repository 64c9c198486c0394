/*
 * Brings up the motion-control card and queries its axes. InitMotionControlHardware does its work
 * once per process, guarded by a static flag. In hardware mode it switches the card to hardware
 * mode, opens it, resets it through ResetHardware and checks the driver. It then loads a ramp
 * table through LoadOasisFifAxisRamp when five axes are reported, and clears the user limits. In
 * simulation mode it only sets mode 0 and opens the card. IsMotorDetected checks presence bits per
 * axis, and the static GetMotorInfo fills a MotorStepsInfo record through a fixed sequence of
 * reads that stops at the first failure.
 */
using System;
using System.IO;


using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using static Pelmemex.VelnoRia.Wrappers.Oasis4i;
using Logger;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class FunctionalMotionControlBaseClass
    {
        /// <summary>
        /// Static, so shared by every instance: once any instance finishes initialization, later
        /// calls on any instance return 1 without touching the card. It is set only at the end of a
        /// successful run, so a failed attempt can be retried.
        /// </summary>
        private static bool m_bDeviceInitialized = false;       

        /// FUNCTION: InitMotionControlHardware()
        public int InitMotionControlHardware(eSimulationMode OpMode)
        {
            if (m_bDeviceInitialized)
                return 1;

            Log.ActiveLog.GetContext("VelnoRia").Begin("MotionInitialization");

            int iOasisCardCount = 0;
            OI_CountCards(ref iOasisCardCount);
            // A zero card count is logged as fatal but does not stop the method; the mode-specific
            // steps below still run.
            if (iOasisCardCount == 0)
            {
                Log.Append(LogEventLevel.Fatal, eAcqERROR.ERROR_MOTION_OASIS_UNDETECTED, "Oasis card was not detected");
            }


            if (OpMode == eSimulationMode.NOT_SIMULATION)
            {
                int iRetVal = -1;

                // Sequential invocation of Oasis related APIs
                // Set Oasis device mode to hardware mode
                iRetVal = OI_SetHardwareMode(1);
                if (iRetVal != 0)
                {
                    Log.Append(LogEventLevel.Fatal, eAcqERROR.ERROR_MOTION_OASIS_UNDETECTED, "Unable to set Oasis card to hardware mode");
                    Log.ActiveLog.GetContext("VelnoRia").End();
                    return -1;
                }

                // Open is attempted only after hardware mode 1 was accepted; on failure the card
                // is put back into mode 0 before returning -1.
                iRetVal = OI_Open();
                if (iRetVal != 0)
                {
                    Log.Append(LogEventLevel.Fatal, "Unable to open Oasis card");
                    OI_SetHardwareMode(0);
                    Log.Append(LogEventLevel.Fatal, "Oasis card is configured as simulation mode.");
                    Log.ActiveLog.GetContext("VelnoRia").End();
                    return -1;
                }

                // ResetHardware blocks for five seconds after a successful reset, so every
                // hardware initialization takes at least that long.
                bool bOasisReset = ResetHardware();
                if (bOasisReset == false)
                {
                    Log.Append(LogEventLevel.Fatal, eAcqERROR.ERROR_MOTION_OASIS_UNDETECTED, "Unable to reset Oasis card");
                    Log.ActiveLog.GetContext("VelnoRia").End();
                    return -1;
                }

                int iDriverOpen = 0;
                // Both the call status and the reported value are checked: a zero return with
                // iDriverOpen of 0 or less is still treated as failure.
                iRetVal = OI_GetDriverOpen(ref iDriverOpen);
                if (iRetVal != 0)
                {
                    Log.Append(LogEventLevel.Fatal, eAcqERROR.ERROR_MOTION_OASIS_UNKNOWN_ERROR, "Unable to open Oasis driver");
                    Log.ActiveLog.GetContext("VelnoRia").End();
                    return -1;
                }
                if (iDriverOpen <= 0)
                {
                    Log.Append(LogEventLevel.Fatal, eAcqERROR.ERROR_MOTION_OASIS_UNKNOWN_ERROR, "Unable to open Oasis driver");
                    Log.ActiveLog.GetContext("VelnoRia").End();
                    return -1;
                }

                int iTotalAxisCount = 0;
                iRetVal = OI_GetTotalAxisCount(ref iTotalAxisCount);
                // The ramp is loaded only when the axis query succeeds and reports exactly five
                // axes; with any other count, or a failed query, this step is skipped without
                // error and initialization continues.
                if (iRetVal == 0 && iTotalAxisCount == 5)
                {
                    if (LoadOasisFifAxisRamp())
                    {
                        Log.Append("Oasis4i T axis Ramp was properly loaded");
                    }
                    else
                    {
                        Log.Append(LogEventLevel.Fatal, eAcqERROR.ERROR_MOTION_OASIS_UNKNOWN_ERROR, "Unable to Load Oasis T Axis Ramp");
                        Log.ActiveLog.GetContext("VelnoRia").End();
                        return -1;
                    }
                }

                // Limits are cleared for the XY, Z, F and T groups only after every earlier check
                // has passed, so a failed initialization leaves them as they were.
                OI_ClearUserLimitsXY();
                OI_ClearUserLimitsZ();
                OI_ClearUserLimitsF();
                OI_ClearUserLimitsT();
            }
            else
            {
                // Return codes are ignored here, so simulation setup cannot fail and the static
                // flag is set regardless.
                OI_SetHardwareMode(0);
                OI_Open();
                Log.Append("Oasis card is configured as simulation mode.");
            }

            m_bDeviceInitialized = true;

            Log.ActiveLog.GetContext("VelnoRia").End();

            return 1;
        }

        /// FUNCTION: LoadOasisFifthAxisRamp()
        private bool LoadOasisFifAxisRamp()
        {
            // Reads 512 tab-separated pairs of unsigned 16-bit values, writes them to card memory,
            // then issues a DSP command; returns true only when every step succeeds. Any
            // exception, such as a non-numeric or out-of-range field rejected by Convert.ToUInt16,
            // is caught below, logged and turned into false.
            try
            {
                // Element 0 holds the pair count, 512, and pair i occupies elements 2i+1 and 2i+2,
                // giving 1025 elements. For example, the fourth valid line "10\t20" (i = 3) lands
                // in ramp[7] and ramp[8].
                ushort[] ramp = new ushort[512 * 2 + 1];
                StringReader fileReader = null;                

                // The plain-text file is preferred; only when it is absent is the encoded variant
                // tried.
                if (File.Exists(XML_FILE_PATH.OasisFifthAxisRampFile))
                {
                    fileReader = new StringReader(File.ReadAllText(XML_FILE_PATH.OasisFifthAxisRampFile));
                }
                else
                {
                    string CMFilePath = string.Copy(XML_FILE_PATH.OasisFifthAxisRampFile);
                    // The encoded variant's path is the configured path with its last character
                    // replaced by "x"; it is decoded with Cipher.ReadEncodedFile using the
                    // SecureCoffee scheme. If neither file exists the method returns false without
                    // logging.
                    CMFilePath = CMFilePath.Remove(CMFilePath.Length - 1, 1);
                    CMFilePath += "x";
                    if (File.Exists(CMFilePath))
                    {
                        string fileContent = Cipher.ReadEncodedFile(CMFilePath, Cipher.Scheme.SecureCoffee);
                        fileReader = new StringReader(fileContent);
                    }
                    else
                    {
                        return false;
                    }
                }

                if (fileReader == null)
                {
                    Log.Append("Oasis4i T axis Ramp Loading Error: File Open Error");
                    return false;
                }

                int i = 0;
                char[] chArray = new char[] { '\t' };
                string str = fileReader.ReadLine();
                ramp[0] = 512;
                // Reading stops at the first empty line or at end of input, so a blank line in the
                // middle ends the table early. Lines that do not split into exactly two
                // tab-separated fields are skipped and do not advance i.
                while (!string.IsNullOrEmpty(str))
                {
                    string[] strArray = str.Split(chArray);
                    if (strArray.Length == 2)
                    {
                        // A 513th valid pair would index past the array; the exception is caught
                        // below and the method returns false.
                        ramp[(i * 2) + 1] = Convert.ToUInt16(strArray[0]);
                        ramp[(i * 2) + 2] = Convert.ToUInt16(strArray[1]);
                        i++;
                    }
                    str = fileReader.ReadLine();
                }
                fileReader.Close();

                // Exactly 512 valid pairs are required; any other count is logged with the number
                // found and rejected before anything is written to the card.
                if (i != 512)
                {
                    string strError = "Oasis4i T axis Ramp Loading Error: Line Count = " + i.ToString();
                    Log.Append(strError);
                    return false;
                }

                // Writes all 1025 elements, count included; the DSP command below is issued only
                // when this write returns 0.
                if (OI_WriteDataMemory(0x4081, ramp, (512 * 2 + 1)) != 0)
                {
                    Log.Append("Oasis4i T axis Ramp Loading Error: Write Ramp");
                    return false;
                }

                if (OI_DSPCommand(0x7C) != 0)
                {
                    Log.Append("Oasis4i T axis Ramp Loading Error: DSP Command");
                    return false;
                }
            }
            catch (Exception e)
            {
                string strMsg = "Oasis4i T axis Ramp Loading Error: " + e.Message;
                Log.Append(strMsg);
                return false;
            }

            return true;
        }

        /// FUNCTION: ResetHardware()
        public bool ResetHardware()
        {
            // Returns false as soon as the reset call reports a nonzero status, without waiting.
            int iRetVal = OI_ResetHardware();
            if (iRetVal != 0)
                return false;

           // Blocks the calling thread for five seconds after a successful reset before reporting
           // success.
           System.Threading.Thread.Sleep(5000);

            return true;
        }

        /// FUNCTION: IsMotorDetected()
        public bool IsMotorDetected(eAxisID AxisID)
        {
            // Returns false, with a logged error, when the status cannot be read or a required bit
            // is clear. An axis not listed in the switch skips every check and is reported as
            // detected.
            int iAxisID = (int)AxisID;
            int iRetVal = 0;
            int[] iPCBType = new int[10];
            Int16 siPcbStatsus = 0;

            switch (iAxisID)
            {
                case (int)eAxisID.EXCITATION_FILTER:
                case (int)eAxisID.EMISSION_FILTER:
                case (int)eAxisID.STAGE_Z:
                case (int)eAxisID.GRIPPER_CLAMP:
                    {
                        iRetVal = OI_ReadAxisStatus(iAxisID, ref siPcbStatsus);
                        if (iRetVal != 0)
                        {
                            Log.AppendError(eAcqERROR.ERROR_MOTION_UNABLE_READ_STATUS, "Unable to read status for axis " + iAxisID.ToString());
                            return false;
                        }
                        // For the four listed axes the motor counts as present only when the top
                        // bit, 0x8000, of the 16-bit status word is set.
                        if ((siPcbStatsus & 0x8000) == 0)
                        {
                            Log.AppendError(eAcqERROR.ERROR_MOTION_MOTOR_NOT_DETECTED, "Motor is not detected on axis " + iAxisID.ToString());
                            return false;
                        }
                        break;
                    }
                case (int)eAxisID.FIFTH_AXIS:
                    {
                        // Only element 0 of the array is passed by reference and examined.
                        iRetVal = OI_ReadPCBStatusEx(ref iPCBType[0]);
                        if (iRetVal != 0)
                        {
                            Log.AppendError(eAcqERROR.ERROR_MOTION_READ_PCB_STATUS_EX, "Unable to run OI_ReadPCBStatusEx on axis " + iAxisID.ToString());
                            return false;
                        }
                        // All three bits must be set. They are checked in the order 4, 1, 2 so
                        // that the first missing one is logged: a value of 7 passes, while 5 fails
                        // at the phase B check.
                        if ((iPCBType[0] & 4) == 0)
                        {
                            Log.AppendError(eAcqERROR.ERROR_MOTION_PCB_NOT_DETECTED, "Oasis4i XA1 board is not detected for axis " + iAxisID.ToString());
                            return false;
                        }
                        if ((iPCBType[0] & 1) == 0)
                        {
                            Log.AppendError(eAcqERROR.ERROR_MOTION_PCB_NOT_DETECTED, "Oasis4i XA1 board did not detect phase A motor for Axis " + iAxisID.ToString());
                            return false;
                        }
                        if ((iPCBType[0] & 2) == 0)
                        {
                            Log.AppendError(eAcqERROR.ERROR_MOTION_PCB_NOT_DETECTED, "Oasis4i XA1 board did not detect phase B motor for axis " + iAxisID.ToString());
                            return false;
                        }
                        break;
                    }
            }

            Log.Append("Oasis4i axis " + iAxisID.ToString() + " was properly detected");
            
            return true;
        }

        /// FUNCTION: GetMotorInfo()
        public static int GetMotorInfo(ref MotorStepsInfo motorStepsInfo)
        {
            // Fills motorStepsInfo in place through ref arguments, so fields read before a failure
            // keep their new values when -1 is returned. Returns 1 on success; for axes other than
            // the two filter axes it returns 1 right after the max-move read.
            int iRetVal = 0;
            int iAxisID = (int)motorStepsInfo.AxisID;

            //get stepsPerRev
            iRetVal = OI_GetAxisStepsPerRev(iAxisID, ref motorStepsInfo.iStepsPerRev);
            if (iRetVal != 0)
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_STEPS_PER_REV,
                          "Failed to get axis steps per revolution for axis " + motorStepsInfo.AxisID.ToString());
                return -1;
            }

            //Get dStepSize
            iRetVal = OI_GetAxisStepSize(iAxisID, ref motorStepsInfo.dStepSize);
            if (iRetVal != 0)
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_STEP_SIZE,
                          "Failed to get axis step size for axis " + motorStepsInfo.AxisID.ToString());
                return -1;
            }

            //Get dCurrentPosition
            iRetVal = OI_ReadAxis(iAxisID, ref motorStepsInfo.dCurrentPosition);
            if (iRetVal != 0)
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_READ_POSITION,
                          "Failed to get axis current position for axis " + motorStepsInfo.AxisID.ToString());
                return -1;
            }

            //Get iRampLUTIndex
            if (motorStepsInfo.AxisID == eAxisID.EXCITATION_FILTER)
            {
                // For the excitation filter the ramp index comes from OI_GetRampT and its status
                // is discarded, so this step never fails for that axis.
                iRetVal = OI_GetRampT(ref motorStepsInfo.iRampLUTIndex);
                iRetVal = 0;
            }
            else
            {     
                iRetVal = OI_GetAxisRamp(iAxisID, ref motorStepsInfo.iRampLUTIndex);                
            }
            if (iRetVal != 0)
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_READ_RAMP_LUT,
                          "Failed to get axis ramp LUT index on axis " + motorStepsInfo.AxisID.ToString());
                return -1;
            }

            //Get siStatusWord
            iRetVal = OI_ReadAxisStatus(iAxisID, ref motorStepsInfo.siStatusWord);
            if (iRetVal != 0)
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_READ_AXIS_STATUS,
                          "Failed to read axis status on axis " + motorStepsInfo.AxisID.ToString());
                return -1;
            }

            //Get iAxisMaxMove 
            iRetVal = OI_GetAxisMaxMove(iAxisID, ref motorStepsInfo.iAxisMaxMove);
            // The max-move status is likewise ignored, for the excitation filter only.
            if (motorStepsInfo.AxisID == eAxisID.EXCITATION_FILTER)
            {
                iRetVal = 0;    
            }
            if (iRetVal != 0)
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_READ_MAX_MOVE,
                          "Unable to get axis Maximum move for axis " + motorStepsInfo.AxisID.ToString());
                return -1;
            }            

            //Read filter changer info            
            switch (motorStepsInfo.AxisID)
            {
                case eAxisID.EMISSION_FILTER:
                    {
                        iRetVal = OI_SelectFilterChanger(0); // 0 is emission
                        if (iRetVal != 0)
                        {
                            Log.AppendError(eAcqERROR.ERROR_MOTION_READ_SELECT_FILTER_CHANGER,
                                      "Unable to select filter changer on axis " + motorStepsInfo.AxisID.ToString());
                            return -1;
                        }                                              
                        break;
                    }
                case eAxisID.EXCITATION_FILTER:
                    {
                        iRetVal = OI_SelectFilterChanger(1); // 1 is excitation
                        if (iRetVal != 0)
                        {
                            Log.AppendError(eAcqERROR.ERROR_MOTION_READ_SELECT_FILTER_CHANGER,
                                      "Unable to select filter changer on axis " + motorStepsInfo.AxisID.ToString());
                            return -1;
                        }
                        break;
                    }
                default:
                    {
                        return 1;
                    }
            }

            // This call takes no axis argument, so it reports on whichever changer was selected
            // just above; the selection must come first.
            iRetVal = OI_ReadFilterChangerInfo(ref motorStepsInfo.dCalibratedUnitPerRev,
                                                       ref motorStepsInfo.dFilterSpacing);
            if (iRetVal != 0)
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_READ_FILTER_CHANGER_INFO,
                          "Unable to get filter changer information on axis " + motorStepsInfo.AxisID.ToString());
                return -1;
            }

            Log.Append("Motor information on axis " + motorStepsInfo.AxisID.ToString() + " was properly read");

            return 1;
        }
    }
}
