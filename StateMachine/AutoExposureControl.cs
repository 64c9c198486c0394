/*
 * Finds the focus position and exposure times for a chip run. RunAutoExposure drives the Z stage,
 * filter wheels, shutter and camera through a fixed sequence of auto-exposure passes and coarse
 * and fine auto-focus passes on the passive reference dye. It then runs one auto-exposure per
 * probe at that probe's wavelength-shifted focus. Each auto-exposure pass goes through
 * GetRecommendedExposure, which positions the hardware and repeats capture and analysis until
 * ObjAutoExposureManagedLayer stops reporting Pending. Results are kept in referenceExposure and
 * probeExposures, scaled by GetCorrectedExposuretime for the protocol's capture temperature.
 * Failures return an event name from VelnoRiaEventNames, usually after setting LastError, and
 * success returns "OK".
 */
using System;
using System.Collections.Generic;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Systems.AutoExposure;
using Pelmemex.VelnoRia.Systems.AutoFocus;
using Pelmemex.VelnoRia.Systems;

namespace StateMachine
{
	/// <summary>
	/// Adds auto-exposure to AutoFocusControl, reusing its Z stage control, image capture, focus
	/// list composition and best-focus fields such as m_dBestCoarseFocus and m_dBestFineFocus.
	/// </summary>
	public class AutoExposureControl : AutoFocusControl
	{
		/// <summary>
		/// Probes to expose after the reference dye; the public setter replaces the whole list, and
		/// each probe in it gets one entry in probeExposures per successful run.
		/// </summary>
		private List<ProbeType> probes = new List<ProbeType>();
		/// <summary>
		/// Maps each probe to its temperature-corrected exposure time; filled only inside the probe
		/// loop of RunAutoExposure.
		/// </summary>
		private Dictionary<ProbeType, decimal> probeExposures = new Dictionary<ProbeType, decimal>();
		/// <summary>
		/// Written at several points during RunAutoExposure, uncorrected at first and
		/// temperature-corrected only after the optional third pass, so a run that fails partway
		/// can leave an uncorrected or partly updated value here.
		/// </summary>
		private decimal referenceExposure;
		private int m_MaxAutoExposureRetry = 4;
		public List<ProbeType> Probes
		{
			get { return probes; }
			set { probes = value; }
		}
		/// <summary>
		/// Returns the live dictionary, not a copy, so callers holding it see it cleared and
		/// refilled by the next run.
		/// </summary>
		public Dictionary<ProbeType, decimal> ProbeExposures
		{
			get { return probeExposures; }
		}
		public decimal ReferenceExposure
		{
			get { return referenceExposure; }
		}
        /// <summary>
        /// Shared parameter singleton; GetRecommendedExposure uses it to compose bmImage on every
        /// capture iteration.
        /// </summary>
        private AutoExposureParameters ObjAutoExposureParameters;
        public AutoExposureControl()
            : base()
        {
            ObjAutoExposureParameters = AutoExposureParameters.GetSingleton();
		}

		/// <summary>
		/// Runs the whole sequence and returns "OK" or an event name. The order matters: exposure
		/// at the default Z, then coarse focus using that exposure, then a second exposure on the
		/// focused image, then fine focus using the second exposure, so each focus search uses an
		/// exposure found nearer to focus. Probes come last because their focus positions are
		/// offsets from the fine focus.
		/// </summary>
		public string RunAutoExposure()
		{
			string strMsg = "";
			// Test the wavelength selection
			int iValidResult = ExcitationWaveLengthSelectionTesting.GetSingleton().ValidWaveLengthSelection(ref strMsg);
			// A positive result only logs strMsg and continues, a negative one stops the run, and
			// zero continues without logging anything.
			if (iValidResult > 0)
			{
				Logger.Log.Append(strMsg);
			}
			else if (iValidResult < 0)
			{
				this.LastError = "Wavelength Testing Failed.  Please try again.";
				Logger.Log.Append(Logger.LogEventLevel.Error, "Wavelength Testing Failed");
				return VelnoRiaEventNames.AutoFocusFailed;
			}

			if (!this.VelnoRia.SetCalibrationTemperature())
			{
				return VelnoRiaEventNames.MajorError;
			}
            // With block tracking, the chamber layout comes from the chip definition named by the
            // block at FirstActiveBlocks, not from the run's own chipDefinition.
            if (chipDefinition.ChipBlockTracking)
            {
                string chipDefName = chipDefinition.CamberInformation.BlockInfoArray[VelnoRia.ChipRunInformation.FirstActiveBlocks].BlockChipDef;
                VelnoRiaChipDefinition curChipDef = VelnoRiaChip.GetChipDef(chipDefName); ;
                ObjAutoExposureManagedLayer.SetChamberInfo(curChipDef.CamberInformation);
            }
            else
            {
                ObjAutoExposureManagedLayer.SetChamberInfo(chipDefinition.CamberInformation);
            }

			Logger.Log.Append("Using two pass with grid finder algorithm type");
			// The managed layer is given its algorithm type and valid exposure range once here,
			// before any of the passes below call into it.
			ObjAutoExposureManagedLayer.SetAlgorithmType(AutoExposureManagedLayer.EAlgorithmType.eET2Pass_Grid);

			Logger.Log.Append("Setting Exposure time range ",
					Logger.Log.FormatContent("Minimum", SystemConfigManager.AutoExposureControl.dMinimumExposureTime),
					Logger.Log.FormatContent("Maximum", SystemConfigManager.AutoExposureControl.dMaximumExposureTime));
			this.ObjAutoExposureManagedLayer.SetValidExposureTimeRange(
				SystemConfigManager.AutoExposureControl.dMinimumExposureTime,
				SystemConfigManager.AutoExposureControl.dMaximumExposureTime);

			AutoExposureParameters.ClearParameters();

            // -1 marks an exposure not yet found; each successful pass overwrites it through its
            // ref parameter.
            double dFirstPassExposureTime = -1;
            double dSecondPassExposureTime = -1;
			AutoExposureManagedLayer.EAutoExposureStatusResults AutoExposureState =
                AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Pending;
			string strStatus;

            // One image object carries the reference dye through the reference passes;
            // GetRecommendedExposure recomposes and recaptures it on each loop iteration.
            BMImage bmTestImage = new BMImage();
            {
                Logger.Log.Append("Running first pass auto-exposure");
                bmTestImage.DyeUsed = m_PassiveRefernceDye;

                // 1st pass: Run auto-exposure, using passive reference dye @ default position
                strStatus = GetRecommendedExposure(
                    ref bmTestImage,
                    AutoFocusControl.ObjFunctional_Z_Stage_Control.DefaultFocusPosition,
                    false,
                    PassiveReferenceDye.dTargetInitialLowerIntensity,
                    PassiveReferenceDye.dTargetInitialDesiredIntensity,
                    PassiveReferenceDye.dTargetInitialUpperIntensity,
                    PassiveReferenceDye.dPassiveReferenceDefaultExposureTime,
                    true,
                    ref dFirstPassExposureTime);
                // The first pass runs with the grid finder off, at the default focus position,
                // starting from the reference dye's default exposure. Any status other than "OK",
                // including AbortProtocol, is passed straight back to the caller.
                if (strStatus != "OK")
                {
                    if (strStatus == VelnoRiaEventNames.AbortProtocol)
                    {
                        LastError = "Auto exposure is aborted";
                        Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                    }
                    else
                    {
                        LastError = "First pass auto-exposure failed, please use manual exposure time.";
                        Logger.Log.Append(Logger.LogEventLevel.Error, "First pass auto-exposure failed");
                    }
                    return strStatus;
                }

                // Run the first coarse focus run
                Logger.Log.Append("Running first pass coarse auto-focus");
                // The coarse focus list is built from the default Z position plus the chip's
                // coarse range and stepping.
                if (!ComposeFocusList(eFocusImageType.eFT_Coarse, AutoFocusControl.ObjFunctional_Z_Stage_Control.DefaultFocusPosition, chipDefinition.AcquisitionSettings.CoarseFocusRange,
                    chipDefinition.AcquisitionSettings.CoarseFocusStepping))
                {
                    LastError = "First pass coarse focus list composition failed, please use manual exposure time.";
                    Logger.Log.Append(Logger.LogEventLevel.Error, "First pass coarse focus list composition failed");
                    return VelnoRiaEventNames.AutoExposureFailed;
                }
                // Searches the coarse list using the first-pass exposure and writes the best
                // position into m_dBestCoarseFocus.
                strStatus = GetBestFocusImagePosition_New(eFocusImageType.eFT_Coarse, dFirstPassExposureTime, ref m_dBestCoarseFocus);
                if (strStatus != "OK")
                {
                    if (strStatus == VelnoRiaEventNames.AbortProtocol)
                    {
                        LastError = "Auto focus is aborted";
                        Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                    }
                    else
                    {
                        LastError = "First pass coarse focus failed, please use manual exposure time.";
                        Logger.Log.Append(Logger.LogEventLevel.Error, "First pass coarse focus failed");
                    }
                    return strStatus;
                }

                GC.Collect();

                Logger.Log.Append("Running second pass auto-exposure");
                // When focus and exposure are skipped, the second pass becomes a fixed 0.1 s
                // marked Success, the same value GetRecommendedExposure returns in that mode.
                if (!SkipAutoFocusAndAutoExposure())
                {
                    // Image Processing object must be "restarted" at the beginning of each auto-exposure run
                    ObjAutoExposureManagedLayer.BeginAutoExposureTesting();

                    // Run the second auto-exposure pass
                    AutoExposureState = ObjAutoExposureManagedLayer.GetRecommendedExposureTimeOnFocusedImage(
                        dFirstPassExposureTime,
                        PassiveReferenceDye.dTargetInitialLowerIntensity,
                        PassiveReferenceDye.dTargetInitialDesiredIntensity,
                        PassiveReferenceDye.dTargetInitialUpperIntensity,
                        true,
                        ref dSecondPassExposureTime);
                }
                else
                {
                    dSecondPassExposureTime = 0.1d;
                    AutoExposureState = AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Success;
                }

                ClearBMImageSetInAutoFocus();

                // There are three outcomes. Success keeps dSecondPassExposureTime. Pending means
                // the focused-image pass did not settle, so a full capture loop resumes from its
                // current value at the coarse focus with the grid finder requested. Any other
                // status fails the run.
                if (AutoExposureState == AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Success)
                {
                    Logger.Log.Append("Second pass auto-exposure successfully completed",
                        Logger.Log.FormatContent("New exposure time", dSecondPassExposureTime));
                }
                else if (AutoExposureState == AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Pending)
                {
                    strStatus = GetRecommendedExposure(
                        ref bmTestImage,
                        m_dBestCoarseFocus,
                        true,
                        PassiveReferenceDye.dTargetInitialLowerIntensity,
                        PassiveReferenceDye.dTargetInitialDesiredIntensity,
                        PassiveReferenceDye.dTargetInitialUpperIntensity,
                        dSecondPassExposureTime,
                        true,
                        ref dSecondPassExposureTime);
                    if (strStatus != "OK")
                    {
                        if (strStatus == VelnoRiaEventNames.AbortProtocol)
                        {
                            LastError = "Auto exposure is aborted";
                            Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                        }
                        else
                        {
                            LastError = "Second pass auto-exposure failed, please use manual exposure time.";
                            Logger.Log.Append(Logger.LogEventLevel.Error, "Second pass auto-exposure failed");
                        }
                        return strStatus;
                    }
                }
                else if (AutoExposureState != AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Success)
                {
                    LastError = "Second pass auto-exposure failed, please use manual exposure time.";
                    Logger.Log.Append(Logger.LogEventLevel.Error, "Second pass auto-exposure failed");
                    return VelnoRiaEventNames.AutoExposureFailed;
                }
                ClearBMImageSetInAutoFocus();

                double dFocusPos = m_dBestCoarseFocus;

                // The fine focus list starts from the coarse best position, and its search uses
                // the second-pass exposure; m_dBestFineFocus then becomes the base Z for every
                // probe.
                if (!this.ComposeFocusList(eFocusImageType.eFT_Fine, dFocusPos, chipDefinition.AcquisitionSettings.FineFocusRange, chipDefinition.AcquisitionSettings.FineFocusStepping))
                {
                    LastError = "Third pass fine focus list composition failed, please use manual exposure time.";
                    Logger.Log.Append(Logger.LogEventLevel.Error, "Third pass fine focus list composition failed");
                    return VelnoRiaEventNames.AutoExposureFailed;
                }
                strStatus = GetBestFocusImagePosition_New(eFocusImageType.eFT_Fine, dSecondPassExposureTime, ref m_dBestFineFocus);
                // Unlike the other passes, this failure always sets the fine-focus message in
                // LastError, even when strStatus is AbortProtocol.
                if (strStatus != "OK")
                {
                    LastError = "Third pass fine focus failed, please use manual exposure time.";
                    Logger.Log.Append(Logger.LogEventLevel.Error, "Third pass fine focus failed");
                    return strStatus;
                }
                ClearBMImageSetInAutoFocus();
                // Stored uncorrected here; GetCorrectedExposuretime is applied further down, after
                // the optional third pass.
                referenceExposure = new decimal(dSecondPassExposureTime);
                Logger.Log.Append("Reference dye auto-focus and auto-exposure completed",
                    Logger.Log.FormatContent("Reference exposure", referenceExposure),
                    Logger.Log.FormatContent("Reference focus", m_dBestFineFocus));
                Logger.Log.Append("Moving Z axis to best fine focus position", Logger.Log.FormatContent("Focus position", m_dBestFineFocus));
                // The Z move must succeed before BestZStageFocusPos is recorded, so a failed move
                // leaves the previously stored position untouched.
                if (!MoveTOBestZStagePos(m_dBestFineFocus))
                {
                    return VelnoRiaEventNames.MajorError;
                }
                AutoFocusControl.ObjControlZStage.BestZStageFocusPos = m_dBestFineFocus;

                BMImage bmImage = new BMImage();
                // Output variables go back to -1 before the optional third pass and the probe loop
                // write into them.
                dFirstPassExposureTime = -1;
                dSecondPassExposureTime = -1;
                dSecondPassExposureTime = -1;
                // With CaptureFirstReferenceOnly, the reference dye gets a third exposure pass at
                // the fine focus, starting from the second-pass value, and its result replaces
                // referenceExposure.
                if (this.VelnoRia.ChipRunInformation.CaptureFirstReferenceOnly)
                {
                    Logger.Log.Append("Running third pass auto-exposure for capture first reference only");
                    bmImage.DyeUsed = PassiveReferenceDye;
                    strStatus = GetRecommendedExposure(
                        ref bmImage,
                        m_dBestFineFocus,
                        true,
                        PassiveReferenceDye.dTargetInitialLowerIntensity,
                        PassiveReferenceDye.dTargetInitialDesiredIntensity,
                        PassiveReferenceDye.dTargetInitialUpperIntensity,
                        (double)referenceExposure,
                        true,
                        ref dSecondPassExposureTime);
                    if (strStatus != "OK")
                    {
                        if (strStatus == VelnoRiaEventNames.AbortProtocol)
                        {
                            LastError = "Auto exposure is aborted";
                            Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                        }
                        else
                        {
                            LastError = String.Format("Auto-exposure for passive reference {0} failed, please use manual exposure time",
                                PassiveReferenceDye.Name);
                            Logger.Log.Append(Logger.LogEventLevel.Error, String.Format("Third-pass Auto-exposure for probe {0} failed",
                                PassiveReferenceDye.Name));
                        }
                        return strStatus;
                    }

                    referenceExposure = new decimal(dSecondPassExposureTime);
                }

                // The temperature correction is applied once to the reference exposure, whichever
                // branch above ran.
                referenceExposure = GetCorrectedExposuretime(PassiveReferenceDye, referenceExposure);

                // Cleared only here, so a failure earlier in the run leaves the previous run's
                // probe exposures in place, and a failure inside the loop leaves only the probes
                // finished so far.
                probeExposures.Clear();
                // Probes are processed in list order; a probe that appears twice in the list makes
                // Dictionary.Add throw ArgumentException on its second pass.
                foreach (ProbeType probe in probes)
                {
                    Logger.Log.Append("Running auto-exposure for probe " + probe.Name);
                    bmImage.DyeUsed = probe.ReporterDye;
                    double dRelativeDyeWaveLengthOffset = 0;
                    // The probe's Z position is the fine focus plus the offset for its emission
                    // filter wavelength, for example fine focus 1200 with an offset of -15 gives
                    // 1185. A lookup failure returns AutoExposureFailed.
                    if (!GetWaveLengthZPositionOffset(probe.ReporterDye.dEmissionFilterWaveLength, ref dRelativeDyeWaveLengthOffset))
                    {
                        return VelnoRiaEventNames.AutoExposureFailed;
                    }
                    double dDyeFocusPosition = m_dBestFineFocus + dRelativeDyeWaveLengthOffset;
                    ObjAutoExposureManagedLayer.BeginAutoExposureTesting();

                    // These hold the lower, desired and upper target intensities in that order,
                    // which is the order GetRecommendedExposure takes them.
                    double lowThreshold = 0;
                    double highThreshold = 0;
                    double initialThreshold = 0;

                    // UseReferenceDyeInitialExposureSettings decides whether probes are judged
                    // against the reference dye's intensity targets or their own.
                    if (!UseReferenceDyeInitialExposureSettings)
                    {
                        Logger.Log.Append("Using probe initial exposure settings");
                        lowThreshold = probe.dTargetInitialLowerIntensity;
                        highThreshold = probe.dTargetInitialDesiredIntensity;
                        initialThreshold = probe.dTargetInitialUpperIntensity;
                    }
                    else
                    {
                        Logger.Log.Append("Using reference dye initial exposure settings");
                        lowThreshold = PassiveReferenceDye.dTargetInitialLowerIntensity;
                        highThreshold = PassiveReferenceDye.dTargetInitialDesiredIntensity;
                        initialThreshold = PassiveReferenceDye.dTargetInitialUpperIntensity;
                    }

                    // Each probe starts from its own default exposure, with the grid finder
                    // requested and the passive-reference flag off. The settled time comes back in
                    // dFirstPassExposureTime, which is reused from probe to probe.
                    strStatus = GetRecommendedExposure(
                        ref bmImage,
                        dDyeFocusPosition,
                        true,
                        lowThreshold,
                        highThreshold,
                        initialThreshold,
                        probe.dDefaultExposureTime,
                        false,
                        ref dFirstPassExposureTime);
                    if (strStatus != "OK")
                    {
                        if (strStatus == VelnoRiaEventNames.AbortProtocol)
                        {
                            LastError = "Auto exposure is aborted";
                            Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                        }
                        else
                        {
                            LastError = String.Format("Auto-exposure for probe {0} failed, please use manual exposure time",
                                probe.Name);
                            Logger.Log.Append(Logger.LogEventLevel.Error, String.Format("Auto-exposure for probe {0} failed",
                                probe.Name));
                        }
                        return strStatus;
                    }

                    Logger.Log.Append(String.Format("Auto-exposure for probe {0} completed", probe.Name),
                        Logger.Log.FormatContent("Exposure", dFirstPassExposureTime));
                    // The correction uses the reporter dye's own ratio, so probes at the same
                    // temperatures can be scaled differently.
                    decimal correctedExposure = GetCorrectedExposuretime(probe.ReporterDye, new decimal(dFirstPassExposureTime));
                    probeExposures.Add(probe, correctedExposure);
                }
            }
            GC.Collect();
			// LastError is cleared only when every pass and every probe has succeeded.
			LastError = "";

			return "OK";
		}

		/// <summary>
		/// Scales an exposure to the protocol's lowest image-capture temperature. dTR is the
		/// protocol temperature divided by the calibration temperature, and the factor is linear in
		/// dTR, using the dye ratio and the fixed 3. For example, ratio 2 with calibration 20 and
		/// protocol 60 gives dTR 3 and factor 1 + 1*2/2 = 2. Ratios below 1 use the reciprocal
		/// form, so ratio 0.5 gives 1/(1 + 1*2/2) = 0.5. Equal temperatures or a ratio of 1 give
		/// factor 1. A zero calibration temperature throws DivideByZeroException.
		/// </summary>
		private decimal GetCorrectedExposuretime(Dye dye, decimal dExposure)
		{
			decimal calibrationTemperature = this.VelnoRia.ChipRunInformation.CalibrationTemperature;
			decimal protocolTemperature = (decimal)this.VelnoRia.ChipRunInformation.Protocol.GetMinCaptureImageTemperature();

			decimal dyeExposureRatioMax100To10 = (decimal)dye.d60To20ExposureRatio;
			decimal dyeExposureRatioMin100To10 = 3;
			//The temperature ratio
			decimal dTR = protocolTemperature / calibrationTemperature;
			//If the ratio is zero then the dyes does not require the temperature adjustment
			//and the old picoGreen settings is used.
			if (dyeExposureRatioMax100To10 <= 0)
				dyeExposureRatioMax100To10 = 1;
			decimal ExposureFactor = 1;

			if (dyeExposureRatioMax100To10 >= 1)
			{
				ExposureFactor =
						1 + (dyeExposureRatioMax100To10 - 1) * (dTR - 1) / (dyeExposureRatioMin100To10 - 1);
			}
			else
			{
				// Dye is more intense at low temperature
				ExposureFactor =
								1 / (1 + (1 / dyeExposureRatioMax100To10 - 1) * (dTR - 1) / (dyeExposureRatioMin100To10 - 1));
			}
			return dExposure * ExposureFactor;
		}

		#region GetRecommendedExposure

		/// <summary>
		/// Prepares the hardware for bmImage.DyeUsed, then repeats capture and analysis until the
		/// managed layer returns a final status. The stage setup is skipped once
		/// m_bIsBestFocusImageStageInit is true. Then the excitation and emission filters are
		/// selected and Z moves to dZPosition. dCurrentExposureTime is only the starting guess,
		/// because each iteration overwrites the working exposure with the algorithm's next value.
		/// dExposureTimeInSec is written only on success or when skipping, so on failure it keeps
		/// the caller's value.
		/// </summary>
		private string GetRecommendedExposure(
			ref BMImage bmImage,
			double dZPosition,
			bool bUseGridFinder,
			double dLowerIntensity,
			double dDesiredIntensity,
			double dUpperIntensity,
			double dCurrentExposureTime,
			bool bIsPassiveReference,
			ref double dExposureTimeInSec)
		{
            if (SkipAutoFocusAndAutoExposure())
            {
                dExposureTimeInSec = 0.1d;
                return "OK";
            }

			// Chips with more than 50000 chambers always run without the grid finder, whatever the
			// caller passed.
			if (this.VelnoRia.ChipDefinition.CamberInformation.TotalNumberOfChambers > 50000)
			{
				bUseGridFinder = false;
			}

            // Opens an AutoExposure log context. Every return below this point ends that context
            // first, and any new early return must do the same to keep Begin and End paired.
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("AutoExposure");
            if (!m_bIsBestFocusImageStageInit)
            {
                // The stage is readied with the run's reference dye, regardless of which dye is
                // being exposed.
                if (!GetAutoFocusStageReady(this.VelnoRia.ChipRunInformation.ReferenceDye))
                {
                    this.LastError = "Could not initialize system for auto-exposure";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.LastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return VelnoRiaEventNames.MajorError;
                }
                m_bIsBestFocusImageStageInit = true;
            }

            if (!SelectExcitationFilter(bmImage.DyeUsed))
            {
                LastError = String.Format("Failed to select excitation filter for dye {0}", bmImage.DyeUsed.Name);
                Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return VelnoRiaEventNames.MajorError;
            }

            if (!SelectEmissionFilter(bmImage.DyeUsed))
            {
                LastError = String.Format("Failed to select emission filter for dye {0}", bmImage.DyeUsed.Name);
                Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return VelnoRiaEventNames.MajorError;
            }

			// Move in position of autoexposure;
			Logger.Log.Append("Moving Z axis to focus position " + dZPosition.ToString());
			// A move takes SetState with MOVE_Z followed by Transit to DONE; -1 from either call
			// means the move failed.
			if (ObjControlZStage.SetState(STATE_NAME.MOVE_Z, eZStagePos.ePList, dZPosition) == -1)
			{
				LastError = "Could not move Z axis to desired position";
				Logger.Log.Append(Logger.LogEventLevel.Error, LastError,
					Logger.Log.FormatContent("Z position", dZPosition));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return VelnoRiaEventNames.MajorError;
			}
			if (ObjControlZStage.Transit(STATE_NAME.DONE) == -1)
			{
				LastError = "Z axis could not reach desired position";
				Logger.Log.Append(Logger.LogEventLevel.Error, LastError,
					Logger.Log.FormatContent("Z position", dZPosition));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return VelnoRiaEventNames.MajorError;
			}

            string strStatus;
			// Initial conditions, user default exposure time given in dCurrentExposureTime
			double dInitialExposureTime = dCurrentExposureTime;

			// Note that we start the whole image processing object up again for every
			//	run of auto-exposure
			ObjAutoExposureManagedLayer.BeginAutoExposureTesting();

			// Expose till we have come to an exposure time that can be used
			AutoExposureManagedLayer.EAutoExposureStatusResults epTestResult = AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Pending;

            // The loop ends only on a non-Pending status, an abort request or a failing step.
            Logger.Log.Append("Running exposure for " + dInitialExposureTime.ToString() + " seconds");
            //Do this while auto-exposure is pending
			while (epTestResult == AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Pending)
			{
                // Check for an abort request.
                if (VelnoRia != null && VelnoRia.IsAbortRequested)
                {
                    LastError = "Auto-exposure is aborted";
                    Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return VelnoRiaEventNames.AbortProtocol;
                }

                if (ObjControlExcitationShutter.SetState(STATE_NAME.OPEN_SHUTTER, dInitialExposureTime, 0) == -1)
                {
                    LastError = "Could not open excitation shutter";
                    Logger.Log.Append(Logger.LogEventLevel.Error, LastError,
                        Logger.Log.FormatContent("Exposure time", dInitialExposureTime));
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return VelnoRiaEventNames.MajorError;
                }
                if (ObjControlExcitationShutter.SetState(STATE_NAME.CLOSE_SHUTTER) == -1)
                {
                    LastError = "Could not open excitation shutter";
                    Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return VelnoRiaEventNames.MajorError;
                }
                // Set the PVCAM setting for integration time + 2
                if (!ObjFunctionalImageCapture.SetCCDIntegrationTimeAndTimeOut(dInitialExposureTime, dInitialExposureTime + 2))
                {
                    LastError = "Failed to set integration time and time-out";
                    Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return VelnoRiaEventNames.MajorError;
                }

                //Config BMImage
                if (!ObjAutoExposureParameters.ComposeBMImage(ref bmImage))
                {
                    LastError = "Unable to compose BMImage";
                    Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return VelnoRiaEventNames.AutoExposureFailed;
                }

                // Set after ComposeBMImage so the image records this iteration's Z position and
                // exposure; X and Y stay at 0.
                bmImage.ImageType = ImageBase.eImageType.eIT_Unknown;
                bmImage.Position = new ImageBase._Position(0, 0, dZPosition);
                bmImage.ExposureTime = dInitialExposureTime;

                // A capture failure returns MajorError at once, before the TOTAL_SHUTTER_CLOSE
                // step below runs.
                if (!ObjFunctionalImageCapture.AutoFocusImageCapture(ref bmImage))
                {
                    LastError = "Unable to capture image";
                    Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return VelnoRiaEventNames.MajorError;
                }

				// Close excitation shutter
				if (ObjControlExcitationShutter.SetState(STATE_NAME.TOTAL_SHUTTER_CLOSE) == -1)
				{
					LastError = "Failed to close excitation shutter";
					Logger.Log.Append(Logger.LogEventLevel.Error, LastError);
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}

                Logger.Log.Append("Image captured, running algorithm");
				// Probe for exposure time
				epTestResult =
					ObjAutoExposureManagedLayer.GetRecommendedExposureTime(bmImage, dInitialExposureTime, bUseGridFinder, dLowerIntensity, dDesiredIntensity, dUpperIntensity, bIsPassiveReference, ref dInitialExposureTime);
                // dInitialExposureTime now holds the algorithm's next value. It is the exposure
                // for the next iteration, or the result if the status is Success.
                Logger.Log.Append("New exposure time: " + dInitialExposureTime.ToString() + " seconds");
			}

			// Any final status other than Success becomes AutoExposureFailed, with the status name
			// included in LastError.
			if (epTestResult != AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Success)
			{
				strStatus = "Auto-exposure did not succeed (" + epTestResult.ToString() + "), please use manual exposure.";
				LastError = strStatus;
				Logger.Log.Append(Logger.LogEventLevel.Error, "Auto-exposure error (" + epTestResult.ToString() + ")");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return VelnoRiaEventNames.AutoExposureFailed;
			}
			// Pass information back over

			dExposureTimeInSec = dInitialExposureTime;
			strStatus = "Auto-exposure complete. Recommended Exposure Time:  " + dExposureTimeInSec.ToString() + " seconds";
			Logger.Log.Append(strStatus);

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            return "OK";
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Looks up the wheel index for the dye's emission wavelength, where a negative index means
		/// no filter matches. The wheel is set to index + 1, so index 0 selects position 1, and a
		/// -1 return from the wheel means failure.
		/// </summary>
		private bool SelectEmissionFilter(Dye dye)
		{
			FunctionalEmissionFilterWheel objEmissionFilterWheel = FunctionalEmissionFilterWheel.GetSingleton();
			int iTargetFilterPos = -1;
			{
				iTargetFilterPos = objEmissionFilterWheel.GetEmFilterIndex(dye.dEmissionFilterWaveLength);
			}
			if (iTargetFilterPos < 0)
			{
				Logger.Log.Append(Logger.LogEventLevel.Error, "Unable to find the appropriate emission filter for dye " + dye.Name);
				return false;
			}

			if (objEmissionFilterWheel.SetFilterPosition(iTargetFilterPos + 1) == -1)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Works like SelectEmissionFilter but on the excitation wheel and excitation wavelength;
		/// only the no-match case is logged here.
		/// </summary>
		private bool SelectExcitationFilter(Dye dye)
		{
			FunctionalExcitationFilterWheel objExcitationFilterWheel = FunctionalExcitationFilterWheel.GetSingleton();
			int iTargetFilterPos = -1;
			{
				iTargetFilterPos = objExcitationFilterWheel.GetExFilterIndex(dye.dExcitationFilterWaveLength);
			}
			if (iTargetFilterPos < 0)
			{
				Logger.Log.Append(Logger.LogEventLevel.Error, "Unable to find the appropriate excitation filter for dye " + dye.Name);
				return false;
			}

			if (objExcitationFilterWheel.SetFilterPosition(iTargetFilterPos + 1) == -1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Computes the Z offset for dWaveLength from the configured wavelength and offset tables,
		/// passing the table size, the interpolation and extrapolation methods and the reference
		/// wavelength to Utilities.GetApproximationAtXWithReference. The offset comes back through
		/// dOffset, and false stops the caller's probe run.
		/// </summary>
		private bool GetWaveLengthZPositionOffset(double dWaveLength, ref double dOffset)
		{
			SystemConfigManager objSysConfigManager = SystemConfigManager.GetSingleton();
			if (!Utilities.GetApproximationAtXWithReference(objSysConfigManager.FocusWavelengthOffsets.WaveLengthOffsets.dWavelengthArray,
				objSysConfigManager.FocusWavelengthOffsets.WaveLengthOffsets.dOffsetArray,
				objSysConfigManager.FocusWavelengthOffsets.iNumberOfOffsets,
				objSysConfigManager.FocusWavelengthOffsets.InterpolationMethod,
				objSysConfigManager.FocusWavelengthOffsets.ExtrapolationMethod,
				objSysConfigManager.ReferenceWaveLength,
				dWaveLength,
				ref dOffset))
			{
				Logger.Log.Append(Logger.LogEventLevel.Error, "Unable to calculate waveLength focus offset",
					Logger.Log.FormatContent("Wavelength", dWaveLength));
				return false;
			}

			return true;
		}

		#endregion Private Methods
	}
}
