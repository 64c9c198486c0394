/*
 * Runs a two-pass auto-focus of the Z stage. RunAutoFocus checks the excitation wavelengths and
 * the calibration temperature, then builds a coarse list of Z positions around the default focus
 * and captures and scores one image at each position. It then builds a finer list around the
 * coarse winner, repeats the search and moves the stage to the result. ComposeFocusList fills a
 * position array and sets the matching image count in ObjAutoFocusParameters, which
 * GetBestFocusImagePosition_New then reads, so a list must be composed for a type before that type
 * is searched. Hardware moves go through singleton controllers, and scoring is handed to
 * ObjAutoExposureManagedLayer; when SkipAutoFocusAndAutoExposure is true, capture is bypassed and
 * the default focus position is used.
 */
using System;

using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.Systems.AutoFocus;
using Pelmemex.VelnoRia.Instruments;
using Pelmemex.VelnoRia.FunctionalControls;

namespace StateMachine
{
	public class AutoFocusControl
	{
		#region Type definitions
		/// <summary>
		/// One entry of a focus list. The position arrays are indexed in the same order as the
		/// captured images, so an image index from the scoring layer maps straight back to a Z
		/// position.
		/// </summary>
		public struct _FocusImageListScore
		{
			public double dZStagePos;
			public double dScore;
		};
		#endregion
		#region Members

		//Singleton objects used by AutoFocusControl to perform needed activities
		private int m_nNumberOfCaptures;
		/// <summary>
		/// Running sum of capture overhead in seconds, paired with m_nNumberOfCaptures. A real
		/// search adds its elapsed time minus the summed exposure time, and a skipped search adds a
		/// fixed 4.0 s for one capture.
		/// </summary>
		private double m_dTotalCaptureTime;
		protected FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
		/// <summary>
		/// Static singletons are shared by every instance of this class, so the Z stage and filter
		/// state seen here is whatever the last caller left.
		/// </summary>
		protected static Functional_Z_Stage_Control ObjFunctional_Z_Stage_Control = Functional_Z_Stage_Control.GetSingleton();
		protected SystemCamera ObjSystemCamera = SystemCamera.GetSingleton();
		
		/// <summary>
		/// Built once in the constructor and sized to the camera's active area. It is reused for
		/// the coarse and fine passes, which is why RunAutoFocus clears its image data between
		/// them.
		/// </summary>
		public AutoExposureManagedLayer ObjAutoExposureManagedLayer;
		
		protected static ControlEmissionFilter ObjControlEmissionFilter = ControlEmissionFilter.GetSingleton();
		protected static ControlEmissionShutter ObjControlEmissionShutter = ControlEmissionShutter.GetSingleton();
		protected static ControlExcitationFilter ObjControlExcitationFilter = ControlExcitationFilter.GetSingleton();
		protected static ControlExcitationShutter ObjControlExcitationShutter = ControlExcitationShutter.GetSingleton();
		protected static ControlImageCapture ObjControlImageCapture = ControlImageCapture.GetSingleton();
		protected static ControlZStage ObjControlZStage = ControlZStage.GetSingleton();
		//String all information about the auto-focus procedure in a structure
		protected AutoFocusParameters ObjAutoFocusParameters;
		
		//External code that this object interfaces with
		public VelnoRiaControl VelnoRia;

		//Settings and set up from pre-run checking
		protected bool m_bUseGridAlgorithm;
		/// <summary>
		/// Default exposure in seconds; RunAutoFocus overwrites it with the reference dye exposure
		/// before either pass.
		/// </summary>
		protected double m_dExposureTime = 0.5;
		protected double m_dThermalCyclerTemperature = 20;
		
		//Internal data structures used to keep track of Z stage positions and the best focus images
		protected Dye m_PassiveRefernceDye;

		/// <summary>
		/// Must be set through ChipDefinition before a non-skipped search, because the chamber
		/// information is read from it after the images are captured.
		/// </summary>
		protected ChipDefinition chipDefinition;
		/// <summary>
		/// RunAutoFocus passes m_dBestCoarseFocus and m_dBestFineFocus by ref into the search, so
		/// the search writes these fields directly.
		/// </summary>
		protected double m_dBestCoarseFocus;
		protected double m_dBestFineFocus;
		protected _FocusImageListScore[] m_dCoarseFocusZStagePosList;
		protected _FocusImageListScore[] m_dFineFocusZStagePosList;
		/// <summary>
		/// Set after the first successful GetAutoFocusStageReady. Nothing in this class clears it,
		/// so filter and camera setup run only on the first non-skipped search of an instance.
		/// </summary>
		protected bool m_bIsBestFocusImageStageInit;
		#endregion
		#region Interface
		bool useReferenceDyeInitialExposureSettings;
		/// <summary>
		/// Text of the most recent failure; successful calls leave the previous text in place.
		/// </summary>
		public string LastError;
		public double ExposureTime { get { return m_dExposureTime; } set { m_dExposureTime = value; } }
		public Dye PassiveReferenceDye { get { return m_PassiveRefernceDye; } set { m_PassiveRefernceDye = value; } }
		public ChipDefinition ChipDefinition { get { return chipDefinition; } set { chipDefinition = value; } }
		public double ThermalCyclerTemperature { get { return m_dThermalCyclerTemperature; } set { m_dThermalCyclerTemperature = value; } }
		public double BestCoarseFocus { get { return m_dBestCoarseFocus; } }
		public double BestFineFocus { get { return m_dBestFineFocus; } }
		public _FocusImageListScore[] CoarseFocusZStagePosList { get { return m_dCoarseFocusZStagePosList; } }
		public _FocusImageListScore[] FineFocusZStagePosList { get { return m_dFineFocusZStagePosList; } }
		public bool UseReferenceDyeInitialExposureSettings { get { return useReferenceDyeInitialExposureSettings; } set { useReferenceDyeInitialExposureSettings = value; } }

		/// <summary>
		/// Reads the grid-algorithm flag from the system configuration and creates the scoring
		/// layer with the camera's width, height and bit depth.
		/// </summary>
		public AutoFocusControl()
		{
			m_bUseGridAlgorithm = SystemConfigManager.AutoFocusControl.bUseGridAlgorithm;
			//Configure object used to store auto-focus settings
			ObjAutoFocusParameters = new AutoFocusParameters();
			//Configure the object used for auto-focus calculations

			ObjAutoExposureManagedLayer = new AutoExposureManagedLayer(ObjSystemCamera.ActiveArea.Width, ObjSystemCamera.ActiveArea.Height, ObjSystemCamera.BitsPerColorPlane, 0);
		}
		/// <summary>
		/// Fills the coarse or fine position list with numOfSteps+1 evenly spaced positions. It
		/// returns false without touching the list when the span would reach the Z upper limit or
		/// go down to the vacuum-on position; an equal value also fails. In skip mode it returns
		/// true and leaves the lists as they were.
		/// </summary>
		public bool ComposeFocusList(eFocusImageType focusImageType, double dBasePosition, double dRange, double dStepSize)
		{
			// if skipping autofocus by setting the barcode to all 9's, don't bother composing the list because it isn't used 
			if (SkipAutoFocusAndAutoExposure())
			{
				return true;
			}

			// The cast truncates, so a partial step is dropped. Example: range 10 and step 3 give
			// 3 steps, so 4 positions.
			int numOfSteps = (int)(dRange / dStepSize);
			// The half-span uses the full double step size, and the upper bound is the last
			// position the list below will reach. Example: range 10, step 2.5 gives 4 steps, so
			// positions run from base-5 up to base+5.
			double dLowerPosition = dBasePosition - (numOfSteps / 2) * dStepSize;
			// With an odd step count the span leans upward, because numOfSteps / 2 is integer
			// division. Example: base 100, step 1, 5 steps gives lower 98 and upper 103.
			double dUpperPosition = dLowerPosition + numOfSteps * dStepSize;
			if (dUpperPosition >= ObjFunctional_Z_Stage_Control.PositionUpperLimit)
			{
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Upper focus limit outside of Z axis range",
					Logger.Log.FormatContent("Upper focus limit", dUpperPosition), Logger.Log.FormatContent("Z axis upper limit", ObjFunctional_Z_Stage_Control.PositionUpperLimit));
				return false;
			}
			if (dLowerPosition <= ObjFunctional_Z_Stage_Control.VacuumOnPosition)
			{
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Lower focus limit outside of Z axis range",
					Logger.Log.FormatContent("Lower focus limit", dLowerPosition), Logger.Log.FormatContent("Z axis lower limit", ObjFunctional_Z_Stage_Control.VacuumOnPosition));
				return false;
			}
			// Any other image type builds no list, yet the method still returns true.
			switch (focusImageType)
			{
				case eFocusImageType.eCoarse:
					m_dCoarseFocusZStagePosList = new _FocusImageListScore[numOfSteps + 1];
					for (int Index = 0; Index < numOfSteps + 1; Index++)
					{
						m_dCoarseFocusZStagePosList[Index].dZStagePos = dLowerPosition + Index * dStepSize;
					}
					ObjAutoFocusParameters.NumOfCoarseFocusBMImages = numOfSteps + 1;
					break;
				case eFocusImageType.eFine:
					m_dFineFocusZStagePosList = new _FocusImageListScore[numOfSteps + 1];
					for (int Index = 0; Index < numOfSteps + 1; Index++)
					{
						m_dFineFocusZStagePosList[Index].dZStagePos = dLowerPosition + Index * dStepSize;
					}
					ObjAutoFocusParameters.NumOfFineFocusBMImages = numOfSteps + 1;
					break;
				default:
					break;
			}
			return true;
		}

		/// <summary>
		/// Skips when a barcode is present and either ends in seven 9s or the run's application is
		/// VelnoriaHDAutomation. A null barcode never skips, even in that application.
		/// </summary>
		public bool SkipAutoFocusAndAutoExposure()
		{
			if (VelnoRia.ScanBarcode != null)
			{
				if (VelnoRia.ScanBarcode.EndsWith("9999999")
					|| (VelnoRia.ChipRunInformation.Application == VelnoRiaApplications.VelnoriaHDAutomation))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Average overhead per capture. Example: one pass of 11 images at 0.5 s exposure taking 20
		/// s adds 20 - 5.5 = 14.5 s, giving about 1.32 s per capture; with no captures it returns
		/// 0.
		/// </summary>
		public double GetCaptureTime()
		{
			if (m_nNumberOfCaptures > 0)
			{
				return m_dTotalCaptureTime / m_nNumberOfCaptures;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Captures one image per position in the chosen list, scores the stack and returns the
		/// position of the sharpest image through dBestFocusPosition. Returns "OK" or a VelnoRia
		/// event name; every error path ends the "VelnoRia" log context it opened.
		/// </summary>
		public string GetBestFocusImagePosition_New(eFocusImageType FocusImageType, double dExposureTimeInSec, ref double dBestFocusPosition)
		{
			// Skip path: both the returned position and m_dBestFineFocus become the stage's
			// default focus position, without any capture or stage move.
			if (SkipAutoFocusAndAutoExposure())
			{
				dBestFocusPosition = Functional_Z_Stage_Control.GetSingleton().DefaultFocusPosition;
				m_dBestFineFocus = Functional_Z_Stage_Control.GetSingleton().DefaultFocusPosition;
				m_nNumberOfCaptures++;
				m_dTotalCaptureTime += 4.0;
				return "OK";
			}
			// Opens the "VelnoRia" log context; each return below this point calls End on it
			// first.
			Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("AutoFocus");

			// Moves Z to the default focus, sets both filter wheels for the run's reference dye
			// and prepares the camera, before the first capture only.
			if (!m_bIsBestFocusImageStageInit)
			{
				if (!GetAutoFocusStageReady(VelnoRia.ChipRunInformation.ReferenceDye))
				{
					LastError = "Could not initialize system for auto-exposure";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}
				m_bIsBestFocusImageStageInit = true;
			}

			// The image count comes from the list composed for this type; a type other than coarse
			// or fine gives zero captures.
			int numImagesInList = 0;
			switch (FocusImageType)
			{
				case eFocusImageType.eCoarse:
					numImagesInList = m_dCoarseFocusZStagePosList.Length;
					break;
				case eFocusImageType.eFine:
					numImagesInList = m_dFineFocusZStagePosList.Length;
					break;
			}

			// Start of the wall-clock timing that feeds m_dTotalCaptureTime once every image has
			// been captured.
			DateTime dTimeBegin = DateTime.Now;
			double dZPosInMicroMeter = 0;
			for (int Index = 0; Index < numImagesInList; Index++)
			{
				// An abort is seen only between positions, before the stage moves, not during a
				// capture.
				if (VelnoRia != null)
				{
					if (VelnoRia.IsAbortRequested)
					{
						this.LastError = "Auto-focus is aborted";
						Logger.Log.Append(Logger.LogEventLevel.Critical, "Auto-focus is aborted");
						Logger.Log.ActiveLog.GetContext("VelnoRia").End();
						return VelnoRiaEventNames.AbortProtocol;
					}
				}
				switch (FocusImageType)
				{
					case eFocusImageType.eCoarse:
						dZPosInMicroMeter = m_dCoarseFocusZStagePosList[Index].dZStagePos;
						break;
					case eFocusImageType.eFine:
						dZPosInMicroMeter = m_dFineFocusZStagePosList[Index].dZStagePos;
						break;
				}
				// Log the image that is about to be captured
				Logger.Log.Append("Capturing focus image",
					Logger.Log.FormatContent("Index", Index),
					Logger.Log.FormatContent("Focus position", dZPosInMicroMeter),
					Logger.Log.FormatContent("Exposure", dExposureTimeInSec));

				//Move Z stage to position
				int nResult = ObjControlZStage.SetState(STATE_NAME.ZSTEPPER_SET_POS_PENDING, eZStagePos.eFocus, dZPosInMicroMeter);
				// The stage moves in two steps: SetState records the target position, then Transit
				// to ZSTEPPER_MOVING performs the move. A result of -1 from either step means
				// failure.
				if (-1 == nResult)
				{
					this.LastError = "Could not move Z axis";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError, Logger.Log.FormatContent("Focus position", dZPosInMicroMeter));
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}
				nResult = ObjControlZStage.Transit(STATE_NAME.ZSTEPPER_MOVING);
				if (-1 == nResult)
				{
					this.LastError = "Z axis could not reach desired position";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError, Logger.Log.FormatContent("Focus position", dZPosInMicroMeter));
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}

				//Open excitation shutter
				nResult = ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATION_SHUTTER_OPEN_PENDING, dExposureTimeInSec, 0);
				if (-1 == nResult)
				{
					this.LastError = "Could not open excitation shutter";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError, Logger.Log.FormatContent("Exposure time", dExposureTimeInSec));
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}
				// The shutter opens in two steps: the pending state carries the exposure time,
				// then the open state is entered.
				nResult = ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATION_SHUTTER_OPEN);
				if (-1 == nResult)
				{
					this.LastError = "Could not open excitation shutter";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError, Logger.Log.FormatContent("Exposure time", dExposureTimeInSec));
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}

				//Store exposure time
				bool bResult = ObjFunctionalImageCapture.SetCCDIntegrationTimeAndTimeOut(dExposureTimeInSec, dExposureTimeInSec + 2.0); //Add some extra time to the time out
				// The camera time-out set just above is the exposure plus 2 s; for example, 0.5 s
				// exposure gives a 2.5 s time-out.
				if (false == bResult)
				{
					this.LastError = "Could not set integration time and time-out";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}

				//Get data for the focus image
				BMImage AutoFocusImage = new BMImage();
				// Fetches the image slot for this type and index from ObjAutoFocusParameters,
				// whose slot count ComposeFocusList set to the list length.
				bResult = ObjAutoFocusParameters.GetBMImage(FocusImageType, Index, ref AutoFocusImage);
				if (false == bResult)
				{
					LastError = "Could not select BMImage destination";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}
				// Tags the image with its Z position, dye and exposure before capture, so the
				// stored image carries its focus metadata.
				AutoFocusImage.ImageType = ImageBase.eImageType.AUTOFOCUS;
				AutoFocusImage.Position = new ImageBase._Position(0, 0, dZPosInMicroMeter);
				AutoFocusImage.DyeUsed = m_PassiveRefernceDye;
				AutoFocusImage.ExposureTime = dExposureTimeInSec;

				//Snap image with camera
				bResult = ObjFunctionalImageCapture.AutoFocusImageCapture(ref AutoFocusImage);
				if (false == bResult)
				{
					LastError = "Could not capture image";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}

				//Close excitation shutter
				nResult = ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATION_SHUTTER_CLOSED);
				if (-1 == nResult)
				{
					this.LastError = "Could not close excitation shutter";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}
			}
			Logger.Log.Append("All focus images successfully captured");
			TimeSpan durationImage = DateTime.Now.Subtract(dTimeBegin);
			m_nNumberOfCaptures += numImagesInList;
			// Only overhead is accumulated: the summed exposure time is taken off the elapsed
			// time.
			m_dTotalCaptureTime += durationImage.TotalSeconds - (numImagesInList * dExposureTimeInSec);

			// With block tracking on, the chamber layout comes from the chip definition named by
			// the block entry at the run's FirstActiveBlocks index; otherwise the chip's own
			// chamber information is used.
			if (chipDefinition.ChipBlockTracking == true)
			{
				String chipDef = chipDefinition.CamberInformation.BlockInfoArray[VelnoRia.ChipRunInformation.FirstActiveBlocks].BlockChipDef;
				ObjAutoExposureManagedLayer.SetChamberInfo(Pelmemex.VelnoRia.DataModel.AcquisitionDataType.VelnoRiaChip.GetChipDef(chipDef).CamberInformation);
			}
			else
			{
				ObjAutoExposureManagedLayer.SetChamberInfo(chipDefinition.CamberInformation);
			}
			Logger.Log.Append("Auto focus algorithm set to two pass with grid finder");

			// The algorithm type is set before the images are inserted and the stack algorithm is
			// run.
			ObjAutoExposureManagedLayer.SetAlgorithmType(AutoFocuserManagedLayer.EAlgorithmType.TwoPassWithGridFinder);
			// Images are re-fetched and inserted in index order, so the best index returned later
			// matches the position list.
			for (int Index = 0; Index < numImagesInList; Index++)
			{
				BMImage AutoFocusImage = new BMImage();
				bool bResult = ObjAutoFocusParameters.GetBMImage(FocusImageType, Index, ref AutoFocusImage);
				if (false == bResult)
				{
					this.LastError = "Uanble to get BMImage";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}
				bResult = ObjAutoExposureManagedLayer.InsertBMImageData(AutoFocusImage);
				if (false == bResult)
				{
					this.LastError = "Uanble to insert BMImage";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.MajorError;
				}
			}
			Logger.Log.Append("Running algorithm");
			AutoFocuserManagedLayer.EAutoFocuserResults eResult = ObjAutoExposureManagedLayer.RunBMImageStackAlgorithm();
			// A grid failure is only logged and the search goes on to read a best index; results
			// not listed here also fall through to that read.
			switch (eResult)
			{
				case AutoFocuserManagedLayer.EAutoFocuserResults.FailCouldNotFindGrid:
					this.LastError = "Unable to find grid for auto-focus";
					Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
					//Not a complete failure, the algorithm will attempt to pick a reasonable best focus despite not finding the grid
					break;
				case AutoFocuserManagedLayer.EAutoFocuserResults.FailPointerNull:
					this.LastError = "Auto-focus algorithm failed";
					Logger.Log.Append(Logger.LogEventLevel.Critical, "Auto-focus stack algorithm failed: pointer is null");
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.AutoFocusFailed;
				case AutoFocuserManagedLayer.EAutoFocuserResults.Fail:
					this.LastError = "Auto-focus algorithm failed";
					Logger.Log.Append(Logger.LogEventLevel.Critical, LastError + ": failure");
					Logger.Log.ActiveLog.GetContext("VelnoRia").End();
					return VelnoRiaEventNames.AutoFocusFailed;
			}
			int nBestIndex = 0;
			// The layer's best index selects the position from the list of this pass, which is
			// stored in the best-focus field and returned through the ref parameter.
			nBestIndex = ObjAutoExposureManagedLayer.GetBestFocusIndex();
			switch (FocusImageType)
			{
				case eFocusImageType.eCoarse:
					m_dBestCoarseFocus = m_dCoarseFocusZStagePosList[nBestIndex].dZStagePos;
					Logger.Log.Append("Auto focus complete",
						Logger.Log.FormatContent("Best coarse focus", m_dBestCoarseFocus),
						Logger.Log.FormatContent("Best coarse focus image index", nBestIndex));
					dBestFocusPosition = m_dBestCoarseFocus;
					break;
				case eFocusImageType.eFine:
					m_dBestFineFocus = m_dFineFocusZStagePosList[nBestIndex].dZStagePos;
					Logger.Log.Append("Auto focus complete",
						Logger.Log.FormatContent("Best fine focus", m_dBestFineFocus),
						Logger.Log.FormatContent("Best fine focus image index", nBestIndex));
					dBestFocusPosition = m_dBestFineFocus;
					break;
			}
			Logger.Log.ActiveLog.GetContext("VelnoRia").End();
			return "OK";
		}

		/// <summary>
		/// Empties the scoring layer's image stack so the next pass scores only its own images,
		/// then forces a garbage collection.
		/// </summary>
		protected void ClearBMImageSetInAutoFocus()
		{
			if (ObjAutoExposureManagedLayer != null)
			{
				ObjAutoExposureManagedLayer.ClearBMImageData();
				System.GC.Collect();
			}
			else
			{
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Failed to clear BMImage data in auto-focus layer");
			}
		}

		/// <summary>
		/// Same two-step move as the capture loop, but it reports failure as false, with LastError
		/// set, instead of an event name.
		/// </summary>
		protected bool MoveTOBestZStagePos(double dPos)
		{
			//Move Z stage to position
			int nResult = ObjControlZStage.SetState(STATE_NAME.ZSTEPPER_SET_POS_PENDING, eZStagePos.eFocus, dPos);
			if (-1 == nResult)
			{
				this.LastError = "Could not move Z axis to focus position";
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Could not move Z axis to focus position", Logger.Log.FormatContent("Focus position", dPos));
				return false;
			}
			nResult = ObjControlZStage.Transit(STATE_NAME.ZSTEPPER_MOVING);
			if (-1 == nResult)
			{
				this.LastError = "Z axis could not reach focus position";
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Z axis could not reach focus position", Logger.Log.FormatContent("Focus position", dPos));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Prepares the hardware in a fixed order: Z to the default focus, emission filter,
		/// excitation filter, then camera. It stops at the first failure and returns false.
		/// </summary>
		protected bool GetAutoFocusStageReady( Dye focusdye )
		{
			Logger.Log.Append("Moving Z axis to default focus position");
			//Move Z axis to default Z position
			int nResult = ObjControlZStage.SetState(STATE_NAME.ZSTEPPER_SET_POS_PENDING, eZStagePos.eDefaultFocus, 0);
			if (-1 == nResult)
			{
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Could not move Z axis");
				return false;
			}
			nResult = ObjControlZStage.Transit(STATE_NAME.ZSTEPPER_MOVING);
			if (-1 == nResult)
			{
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Z axis could not reach default focus position");
				return false;
			}

			//Move filter wheels to correct positions for dye
			if (SelectEmissionFilter(focusdye) == false)
			{
				LastError = String.Format("Failed to select emission filter for dye {0}", focusdye.Name);
				Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
				Logger.Log.ActiveLog.GetContext("VelnoRia").End();
				return false;
			}
			if (SelectExcitationFilter(focusdye) == false)
			{
				LastError = String.Format("Failed to select excitation filter for dye {0}", focusdye.Name);
				Logger.Log.Append(Logger.LogEventLevel.Critical, this.LastError);
				Logger.Log.ActiveLog.GetContext("VelnoRia").End();
				return false;
			}
			

			//Initialize camera to accept commands
			Logger.Log.Append("Initializing camera");
			// The camera is initialized only if it is not already in the initialized state, and a
			// failed attempt is retried once.
			if (ObjControlImageCapture.GetState() != (int)STATE_NAME.CAMERA_INITIALIZED)
			{
				nResult = ObjControlImageCapture.SetState(STATE_NAME.CAMERA_INITIALIZED);
				if (-1 == nResult)
				{
					//Retry once before giving up
					nResult = ObjControlImageCapture.SetState(STATE_NAME.CAMERA_INITIALIZED);
					if (-1 == nResult)
					{
						Logger.Log.Append(Logger.LogEventLevel.Critical, "Could not initialize camera");
						return false;
					}
				}
			}

			Logger.Log.Append("Configuring camera");
			// Configuration is requested on every call, whether or not initialization was needed.
			nResult = ObjControlImageCapture.SetState(STATE_NAME.CAMERA_CONFIGURE_PENDING);
			if (-1 == nResult)
			{
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Could not configure camera");
				return false;
			}
			return true;
		}
		public string RunAutoFocus()
		{
			//First, test wavelengths			
			string testResult = "";
			// A positive result only logs the test text, a negative result fails auto-focus, and
			// zero continues silently.
			int res = ExcitationWaveLengthSelectionTesting.GetSingleton().ValidWaveLengthSelection(ref testResult);
			if (res > 0)
			{
				Logger.Log.Append(testResult);
			}
			else if (res < 0)
			{
				this.LastError = "Wavelength Testing Failed.  Please try again.";
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Wavelength Testing Failed");
				return VelnoRiaEventNames.AutoFocusFailed;
			}

			if (!VelnoRia.SetCalibrationTemperature())
			{
				return VelnoRiaEventNames.MajorError;
			}

			// The reference dye exposure is converted once and used for both the coarse and the
			// fine pass.
			ExposureTime = Convert.ToDouble(VelnoRia.ChipRunInformation.ReferenceDyeExposure);
			//Compose list of Z stage positions for weak focus images
			string strEventName = "OK";
			// The coarse pass is centred on the stage's default focus, using the range and step
			// size from the selected chip's acquisition settings.
			if (!this.ComposeFocusList(eFocusImageType.eCoarse, ObjFunctional_Z_Stage_Control.DefaultFocusPosition,
				Pelmemex.VelnoRia.DataModel.AcquisitionDataType.VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.CoarseFocusRange,
				Pelmemex.VelnoRia.DataModel.AcquisitionDataType.VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.CoarseFocusStepping))
			{
				
				return VelnoRiaEventNames.AutoFocusFailed;
			}

			// Writes m_dBestCoarseFocus through the ref. In skip mode it receives the default
			// focus position.
			strEventName = GetBestFocusImagePosition_New(eFocusImageType.eCoarse, ExposureTime, ref m_dBestCoarseFocus);
			if (strEventName != "OK")
			{
				return strEventName;
			}
			
			System.GC.Collect();
			ClearBMImageSetInAutoFocus(); //Remove data created for weak focus images
			// The fine pass is centred on the coarse result. Example: coarse best 150 with fine
			// range 4 and step 1 gives fine positions 148 to 152.
			double dNewFocusPos = m_dBestCoarseFocus;

			if (!this.ComposeFocusList(eFocusImageType.eFine, dNewFocusPos,
				Pelmemex.VelnoRia.DataModel.AcquisitionDataType.VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.FineFocusRange,
				Pelmemex.VelnoRia.DataModel.AcquisitionDataType.VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.FineFocusStepping))
			{
				return VelnoRiaEventNames.AutoFocusFailed;
			}

			strEventName = GetBestFocusImagePosition_New(eFocusImageType.eFine, ExposureTime, ref m_dBestFineFocus);
			if (strEventName != "OK")
			{
				return strEventName;
			}
			
			ClearBMImageSetInAutoFocus(); //Remove data created for strong focus images
			Logger.Log.Append("Move Z-Stage to best position = " + m_dBestFineFocus.ToString()); //should appear after Best fine focus image index is found
			// The stage is moved only after both passes succeed, and the result is then copied to
			// ObjControlZStage.BestZStageFocusPos.
			if (!MoveTOBestZStagePos(m_dBestFineFocus))
			{
				return VelnoRiaEventNames.MajorError;
			}
			ObjControlZStage.BestZStageFocusPos = m_dBestFineFocus;//set best focus to control stage			
			System.GC.Collect();
			return "OK";
		}

		/// <summary>
		/// Finds the emission filter index for the dye's emission wavelength and sets the wheel to
		/// that index plus one, so index 0 selects position 1. A negative index or a -1 from the
		/// wheel gives false.
		/// </summary>
		private bool SelectEmissionFilter(Dye dye)
		{
			FunctionalEmissionFilterWheel EmissionFilterWheel = FunctionalEmissionFilterWheel.GetSingleton();
			int emissionfilterIndex = -1;
			emissionfilterIndex = EmissionFilterWheel.GetEmFilterIndex(dye.dEmissionFilterWaveLength);
			if (emissionfilterIndex < 0)
			{
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Unable to find the appropriate emission filter for dye " + dye.Name);
				return false;
			}
			if (-1 == EmissionFilterWheel.SetFilterPosition(emissionfilterIndex + 1))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Same lookup and plus-one positioning as SelectEmissionFilter, using the dye's excitation
		/// wavelength on the excitation wheel.
		/// </summary>
		private bool SelectExcitationFilter(Dye dye)
		{
			FunctionalExcitationFilterWheel ExcitationFilterWheel = FunctionalExcitationFilterWheel.GetSingleton();
			int excitationfilterIndex = -1;
			excitationfilterIndex = ExcitationFilterWheel.GetExFilterIndex(dye.dExcitationFilterWaveLength);
			if (excitationfilterIndex < 0)
			{
				Logger.Log.Append(Logger.LogEventLevel.Critical, "Unable to find the appropriate excitation filter for dye " + dye.Name);
				return false;
			}
			if (-1 == ExcitationFilterWheel.SetFilterPosition(excitationfilterIndex + 1))
			{
				return false;
			}
			return true;
		}
		#endregion
	}
}
