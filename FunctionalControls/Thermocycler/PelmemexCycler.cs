/*
 * Drives a thermal cycler controller board over a serial port and adapts it to the
 * BaseThermalCycler contract. Start loads the hardware, calibration and ramp-rate XML files,
 * saving defaults when they are absent, and builds and boots the board. It then sends per-heater
 * factors, may replace the calibration with one held in the board's EEPROM, and powers the
 * controller at 20 degrees. If the heatsink fan reads slow, Start runs a heat/cool test before
 * raising a major error. Most other members are thin wrappers over the board, several of them
 * retrying a call up to four times. Board events write lastError, which GetError returns; Start
 * must run before any member that uses board, and Stop sets board back to null.
 */
namespace FunctionalControls.Thermocycler
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization.Formatters.Binary;
	using Systems.SystemConfigManager;
	using System.IO;
	using FirmwareInterface;
	using FunctionalControls.Thermocycler;
	using Pelmemex.VelnoRia.Common;
	using Pelmemex.VelnoRia.DataModel.SystemCalibrations;

	public class PelmemexCycler : BaseThermalCycler
	{
		/// <summary>
		/// Created once by Start and reused by later Start calls until Stop clears it; the other
		/// members call into it without a null check.
		/// </summary>
		private TCBoard board;
		private HardwareConfiguration hardwareConfig;
		private HardwareCalibrationConfiguration calibration;
		private RampRatesConfiguration rampRatesConfig;

		/// <summary>
		/// Holds the latest message from the fan check, a board error message or a communication
		/// error; each new error overwrites it, and GetError returns it.
		/// </summary>
		private string lastError;

		public HardwareConfiguration HardwareConfiguration
		{
			get
			{
				return hardwareConfig;
			}
		}

		public HardwareCalibrationConfiguration Calibration
		{
			get
			{
				return calibration;
			}
		}

		public TCBoard Board
		{
			get
			{
				return board;
			}
		}

		/// <summary>
		/// Latches after the first "error" message so later ones are ignored; nothing in this class
		/// resets it.
		/// </summary>
		bool errorWasLogged = false;

		/// <summary>
		/// Fallback for FindBestRampRate when no rates are loaded or the stored value is 0; it
		/// equals the "Normal" entry of the default ramp-rate configuration.
		/// </summary>
		ProtocolRampRate defaultRate = new ProtocolRampRate
		{
			Name = "Normal 2.5C/s",
			StoredRampRate = 10,
			ActualRampRate = 2.5,
		};

		public PelmemexCycler()
		{
		}

		public override bool Start()
		{
			System.Threading.Thread.Sleep(5000);	// Make sure the previous failed thread is released from PortName, in case reconnect after USB communication issue
			Logger.Log.Append("Opening Pelmemex thermocycler communication on port " + PortName);
			if (board == null)
			{
				// Either file name counts as present, but the load call always receives the .xml
				// path.
				string tcConfigFilePath = Path.Combine(XML_FILE_PATH.ConfigPrefixPath, "TCConfig.xml");
				string tcConfigFilePath1 = Path.Combine(XML_FILE_PATH.ConfigPrefixPath, "TCConfig.xmx");
				if (File.Exists(tcConfigFilePath) || File.Exists(tcConfigFilePath1))
				{
					hardwareConfig = HardwareConfiguration.Load(tcConfigFilePath);
				}
				else
				{
					hardwareConfig = HardwareConfiguration.CreateDefaultConfiguration();
					Storage.SaveXml(hardwareConfig, tcConfigFilePath);
				}
				// Set after loading or saving, so the port in the file is always replaced by this
				// cycler's PortName, and a newly written default file does not carry it.
				hardwareConfig.BoardSerialPort = PortName;
				Logger.Log.Append("Hardware configuration read");
				string path = XML_FILE_PATH.strSystemTCCalFile;
				if (File.Exists(path))
					calibration = HardwareCalibrationConfiguration.Load(path);
				else
				{
					calibration = HardwareCalibrationConfiguration.CreateDefaultConfiguration();
					Storage.SaveXml(calibration, path);
				}
				Logger.Log.Append("Calibration read");

				string ratePath = Path.Combine(XML_FILE_PATH.ConfigPrefixPath, "FC1_RampRates.xml");
				string ratePath1 = Path.Combine(XML_FILE_PATH.ConfigPrefixPath, "FC1_RampRates.xmx");
				if (File.Exists(ratePath) || File.Exists(ratePath1))
				{
					rampRatesConfig = Storage.LoadXml<RampRatesConfiguration>(ratePath);
				}
				else
				{
					rampRatesConfig = RampRatesConfiguration.CreateDefaultConfiguration();
					Storage.SaveXml(rampRatesConfig, ratePath);
				}
				Logger.Log.Append("Ramp Rate read");

				// Applied before the board is built so the board receives the calibrated
				// configuration; later steps read hardwareConfig.Calibration rather than the
				// calibration field.
				hardwareConfig.ApplyCalibration(calibration);

				board = new TCBoard(hardwareConfig);
				// Handlers are attached only when a new board is created, so repeated Start calls
				// do not subscribe twice.
				board.CommunicationError += new EventHandler(board_CommunicationError);
				board.MessageReceived += new MessageReceivedEventHandler(board_MessageReceived);
				Logger.Log.Append("Controller board created");
			}

			Logger.Log.Append("Initializing Pelmemex thermocycler controller");
			board.Boot();
			Logger.Log.Append("board booted");
			// BootDelay is in seconds; a value of 3 waits 3000 ms before the echo check.
			System.Threading.Thread.Sleep(hardwareConfig.BootDelay * 1000);
			board.VerifyEcho();
			Logger.Log.Append("board Verify echo done");
			board.QueryConfiguration();
			Logger.Log.Append("Cycler boot completed");

			int lockingMechInterlockState = 0;
			int rearFanSpeed = 0;
			int hsFanSpeed = 0;
			bool isHSFanSpeedBad = false;

			// If the status read returns false, the fan is not judged and isHSFanSpeedBad stays
			// false.
			if (board.ReadFanStatus(out lockingMechInterlockState, out hsFanSpeed, out rearFanSpeed))
			{
				Logger.Log.Append("Fan Status Read: " + hsFanSpeed.ToString());
				// Only records the failure here; the confirming heat/cool test needs the
				// controller powered in Full mode, which happens further down.
				if (hsFanSpeed < hardwareConfig.HeakSinkFanThreshold)
				{
					this.lastError = "Heatsink fan is not working (fan speed is " + hsFanSpeed.ToString() + ").";
					Logger.Log.AppendError(this.lastError);
					isHSFanSpeedBad = true;
				}
			}

			Logger.Log.Append("Pelmemex thermocycler controller initialized");

			// Each configured heater is marked present and gets factors from the first calibration
			// entry with the same Index, or all zeros when none matches.
			foreach (HeaterInfo heaterInfo in hardwareConfig.HeaterInfos)
			{
				board.SetHeaterPresence(heaterInfo.Index, true);
				bool foundMatch = false;
				foreach (HeaterCalibration heaterCal in hardwareConfig.Calibration.HeaterCalibrations)
				{
					if (heaterCal.Index == heaterInfo.Index)
					{
						// A nonzero A replaces the quadratic A*t*t + B*t with the straight line
						// through its values at 25 and 60, with a zero first factor and C dropped.
						// For example, A=0.001 and B=1 give 25.625 and 63.6, so the slope is
						// 37.975/35 = 1.085 and the offset is 25.625 - 27.125 = -1.5.
						bool linear = (heaterCal.A != 0);
						if (linear)      // compute linear term
						{
							decimal hotTemp = heaterCal.A * 25 * 25 + heaterCal.B * 25;
							decimal coldTemp = heaterCal.A * 60 * 60 + heaterCal.B * 60;
							decimal factorA = 0M;
							decimal factorB = (coldTemp - hotTemp) / (60-25);
							decimal factorC = hotTemp - factorB * 25;
							board.SetHeaterFactors(heaterInfo.Index, factorA, factorB, factorC);
						}
						else
						{
							// With A equal to zero, the stored coefficients go to the board
							// unchanged, including C.
							board.SetHeaterFactors(heaterInfo.Index, heaterCal.A, heaterCal.B, heaterCal.C);
						}
						foundMatch = true;
						break;
					}
				}
				if (!foundMatch)
					board.SetHeaterFactors(heaterInfo.Index, 0, 0, 0);				
			}

			// The EEPROM steps run only when the board reports the expected magic number;
			// otherwise the adjusts and ramp deltas from the file stay in force.
			if (board.ReadMagicNumber() == TCBoard.MagicNumber)
			{
				try
				{
					if (board.IsCalibrationStored())
					{
						// When the board's stored codes differ from the file's, the EEPROM stream
						// replaces the calibration, is written to the calibration file, and its
						// codes are saved to the board so that the next Start finds a match and
						// skips this step.
						if (!board.IsSameCalibrationCode(hardwareConfig.Calibration.GetCode1(), hardwareConfig.Calibration.GetCode2()))
						{
							HardwareCalibrationConfiguration heatedCoverCalibration = null;
							try
							{
								byte[] calBytes = board.LoadCalibrationStreamFromEEPROM();
								MemoryStream mstream = new MemoryStream(calBytes, 0, calBytes.Length);
								BinaryFormatter bf = new BinaryFormatter();
								// Deserialization may build only the three listed types; any other
								// type in the stream throws into the catch below.
								bf.Binder = new AdmittedTypesBinder(typeof(HardwareCalibrationConfiguration), typeof(List<HeaterCalibration>), typeof(HeaterCalibration));
								heatedCoverCalibration = (HardwareCalibrationConfiguration)bf.Deserialize(mstream);
							}
							catch (System.Exception err)
							{
								// A bad stream is logged, and the calibration from the file
								// remains in use.
								heatedCoverCalibration = null;
								Logger.Log.AppendError("Hardware calibration in eeprom was invalid - Exception: \n" + err.Message);
							}
							if (heatedCoverCalibration != null)
							{
								hardwareConfig.ApplyCalibration(heatedCoverCalibration);
								string heatedCoverCalFilePath = XML_FILE_PATH.strSystemTCCalFile;
								Storage.SaveXml(hardwareConfig.Calibration, heatedCoverCalFilePath);	// Overwrite the hardwareCal file
								board.SaveCalibrationCode(hardwareConfig.Calibration.GetCode1(), hardwareConfig.Calibration.GetCode2());	// Overwrite the in eeprom
								Logger.Log.Append("Calibration Files updated from EEPROM");
							}
						}
					}
					// The words at 20 and 22 are stored offset by 1000 and scaled by 1000: 1050
					// gives 0.05, 950 gives -0.05 and 1000 gives 0.
					board.BeginEEPROM();
					UInt16 hcAdjust = board.ReadEEPROM(20);
					UInt16 ccAdjust = board.ReadEEPROM(22);
					board.EndEEPROM();
					hardwareConfig.Calibration.HeatingAdjust = (hcAdjust - 1000M) / 1000M;
					hardwareConfig.Calibration.CoolingAdjust = (ccAdjust - 1000M) / 1000M;

				}
				catch (Exception ex)
				{
					Logger.Log.AppendError("Hardware calibration in eeprom was invalid - using heating and cooling current adjusts from file - Exception: \n" + ex.Message);
				}
				// This try is separate so that a failed ramp-rate read does not discard the
				// current adjusts read above.
				try
				{
					decimal heatingRate = 0;
					decimal coolingRate = 0;
					board.ReadRampRateAdjustment(ref heatingRate, ref coolingRate);
					hardwareConfig.Calibration.HeatingRampRateDelta = heatingRate;
					hardwareConfig.Calibration.CoolingRampRateDelta = coolingRate;
				}
				catch (Exception ex)
				{
					Logger.Log.AppendError("Ramp Rate adjustment in eeprom was invalid - using heating and cooling ramp rate adjusts from file - Exception: \n" + ex.Message);
				}
			}
			// Runs whether or not the EEPROM was read, using either the EEPROM values or those
			// from the file.
			board.SetHeatingCoolingCurrentAdjust(hardwareConfig.Calibration.HeatingAdjust, hardwareConfig.Calibration.CoolingAdjust);

			// Leaves the same idle state that SetActive(true) sets.
			board.SetTargetTemp(20);
			board.SetRampRate(2);
			board.SetPower(true);
			board.SetTempControllerMode(TempControllerMode.Full);

			Logger.Log.Append("Pelmemex thermocycler initialization completed");

			// A passing test returns true despite the low speed reading; a failing one raises a
			// major error and makes Start return false.
			if (isHSFanSpeedBad)
			{
				if (!IsGoodHeaksinkFans())
				{
					this.OnMajorError();
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Heats to 95 and then must cool to 4 within 60 s. That cooling time times 1.5, capped at
		/// 60, becomes the limit for five more heat/cool cycles (i = 2 to 6). For example, 30 s
		/// gives 45 s, and 50 s gives 75 s capped to 60. Only the cooling times decide the result.
		/// A failure resets the target to 20, while a pass leaves the target at 4 and the ramp rate
		/// at 5.
		/// </summary>
		private bool IsGoodHeaksinkFans()
		{
			Logger.Log.Append("Pelmemex thermocycler checking heatsink fan start");

			board.SetRampRate(5);
			board.SetPower(true);
			board.SetTempControllerMode(TempControllerMode.Full);

			double secs1 = 0;
			double secs2 = 0;
			double secs3 = 0;

			secs3 = SetTempTimeOut(95.0M, 60.0);		//  heat to 95C as the fist cycle before really testing heatsink

			secs1 = SetTempTimeOut(4.0M, 60.0);     // first cycle do normal timeout 60 secs, failed if not able to cool to 4C within 60 secs 

			if (secs1 < 0)
			{
				board.SetTargetTemp(20);
				Logger.Log.Append("Pelmemex thermocycler checking heatsink: confirmed heatsink fan does not work at temperature setting cycle 1.");
				return false;
			}

			secs1 *= 1.5;			// second cycle do 1.5 times timeout of the first cycle, but max when over 60 secs
			secs1 = Math.Min(secs1, 60.0);

			for (int i = 2; i < 7; i++)	// cycles 2~6, only check if it will not able to reach target termperature within predicted timeout.
			{
                secs3 = SetTempTimeOut(95.0M, 60.0);		//  heat to 95C as the fist cycle before really testing heatsink
                secs2 = SetTempTimeOut(4.0M, secs1);

				if (secs2 < 0)
				{
					board.SetTargetTemp(20);
					Logger.Log.Append($"Pelmemex thermocycler checking heatsink: confirmed heatsink fan does not work at temperature setting cycle {i}.");
					return false;
				}
			}

			Logger.Log.Append("Pelmemex thermocycler checking heatsink: pass all temperature setting cycle. Fun works well.");
			return true;
		}

		/// <summary>
		/// Sets the target and polls the first temperature output every 500 ms until it is within 1
		/// degree or the elapsed time exceeds the limit. It returns the elapsed seconds or -1.
		/// Because the final test looks only at elapsed time, reaching the target on the read that
		/// also passes the limit still returns -1.
		/// </summary>
		private double SetTempTimeOut(decimal temperature, double TimeOutSecs)
		{
			board.SetTargetTemp(temperature);

			decimal mtChuckTemperature=0;
			decimal refTemperature = 0;
			decimal lidTemperature = 0;

			DateTime startTime = DateTime.UtcNow;
			double timeOut = -1;

			do
			{
				this.board.ReadTemperatures(out mtChuckTemperature, out refTemperature, out lidTemperature);
				System.Threading.Thread.Sleep(500);
				timeOut = (DateTime.UtcNow - startTime).TotalSeconds;
			} while (Math.Abs(temperature - mtChuckTemperature) > 1.0M && timeOut <= TimeOutSecs);

			if (timeOut > TimeOutSecs)
			{
				Logger.Log.Append($"Pelmemex thermocycler checking heatsink can SetTempTimeOut: not able to set temperature to {temperature} within {TimeOutSecs} secs.");

				return -1;
			}

			Logger.Log.Append($"Pelmemex thermocycler checking heatsink can SetTempTimeOut: set temperature to {temperature} in {timeOut} secs.");
			return timeOut;
		}

		/// <summary>
		/// Reads the first line of version.txt; an update is needed when that line does not contain
		/// the board's firmware version. Any exception, such as a missing file, a null line or a
		/// null board, leaves isCurrentFirmware true, so the result is false.
		/// </summary>
		public override bool NeedToUpdateFirmware(string fpath)
		{
			bool isCurrentFirmware = true;
			try
			{
				StreamReader reader = new StreamReader(Path.Combine(fpath, "version.txt"));
				string version = reader.ReadLine();
				reader.Close();
				isCurrentFirmware = version.Contains(board.FirmwareVersion);
			}
			catch { }

			return !isCurrentFirmware;
		}

		/// <summary>
		/// Returns null on success or an error message. It opens a boot interface on the same port
		/// at 57600, resets, syncs the baud rate, writes the bootloader, waits 6 s for it to answer
		/// an echo, and then programs the firmware. Both hex files must exist before anything is
		/// sent.
		/// </summary>
		public override string UpdateFirmware(string filepath)
		{
			FirmwareInterface.SerialPortBootInterface buttonBoardBIO = null;
			int buttonBoardSpeed = 57600;
			string bootPath = Path.Combine(filepath, "bootloader.hex");
			string firmPath = Path.Combine(filepath, "firmware.hex");

			if (!File.Exists(bootPath))
				return "bootloader.hex was not found";
			if (!File.Exists(firmPath))
			    return "firmware.hex was not found";

			try
			{
				// Lets the Windows Forms message queue run before and after the blocking transfer.
				System.Windows.Forms.Application.DoEvents();
				buttonBoardBIO = new FirmwareInterface.SerialPortBootInterface(buttonBoardSpeed, PortName);
				buttonBoardBIO.Open();
				buttonBoardBIO.Reset(94);
				FirmwareInterface.BootHexFile bootFile = FirmwareInterface.BootHexFile.Load(bootPath);
				buttonBoardBIO.Purge();
				buttonBoardBIO.AutoBaudLock();
				buttonBoardBIO.WriteBootHexFile(bootFile);
				buttonBoardBIO.Purge();
				System.Threading.Thread.Sleep(6000);
				buttonBoardBIO.VerifyEcho();
				FirmwareInterface.HexFile firmware = FirmwareInterface.HexFile.Load(firmPath);
				buttonBoardBIO.Program(firmware);
				buttonBoardBIO.Close();
				buttonBoardBIO = null;
				System.Windows.Forms.Application.DoEvents();
			}
			catch (Exception ex)
			{
				// The port is closed on failure so that a later attempt can reopen it.
				if (buttonBoardBIO != null)
					buttonBoardBIO.Close();
				buttonBoardBIO = null;
				return ex.Message;
			}
			return null;
		}

		private void board_MessageReceived(object sender, FirmwareInterface.MessageEventArgs e)
		{
			// errors values are assumed to be ints
			// errors either automatically or manually close the firmware interface
			// only report first error
			if (e != null && e.Message != null && e.Message.Name == "error" && !errorWasLogged)
			{
				errorWasLogged = true;
				FirmwareInterface.IntParameter p = null;
				if (e.Message.Parameters.Count > 0)
					p = e.Message.Parameters[0] as FirmwareInterface.IntParameter;
				// A missing or non-integer first parameter falls through to the unspecified
				// message; code 30 gets its own text.
				if (p != null)
				{
					if (p.Value == 30)
						lastError = String.Format("Error {0}: temperature exceeded allowable range. Ensure the instrument is running in specified ambient conditions. If the error comes back, please contact technical support", p.Value);
					else
						lastError = String.Format("Error {0}: please contact technical support", p.Value); ;
				}
				else
					lastError = "The type of error was unspecificed";
				Logger.Log.AppendError(lastError);
				OnMajorError();
			}
		}

		/// <summary>
		/// Only records the text; unlike an error message, it neither logs nor raises a major
		/// error.
		/// </summary>
		private void board_CommunicationError(object sender, System.EventArgs e)
		{
			lastError = "Communication error";
		}

		public override string GetVersion()
		{
			return "FC1-" + board.FirmwareVersion;
		}

		public override string GetError()
		{
			return lastError;
		}

		/// <summary>
		/// False before the first Start and after Stop.
		/// </summary>
		public override bool IsOpen
		{
			get
			{
				return board != null && board.IsOpen;
			}
		}

		/// <summary>
		/// Clearing board makes the next Start reload every configuration file and reattach the
		/// handlers; calling other members in between throws.
		/// </summary>
		public override void Stop()
		{
			Logger.Log.Append("Closing thermocycler communication");
			board.Stop();
			board = null;
		}

		public override void Abort()
		{
			board.Abort();
		}

		public override void Reset()
		{
			board.Reset();
		}

		/// <summary>
		/// True restores Start's idle state and waits 1 s. False switches to fan-only mode before
		/// cutting power, then sets both fan duty cycles to 0.
		/// </summary>
		public override void SetActive(bool bActive)
		{
			if (bActive)
			{
				board.SetTargetTemp(20);
				board.SetRampRate(2);
				board.SetPower(true);
				board.SetTempControllerMode(TempControllerMode.Full);
				System.Threading.Thread.Sleep(1000);
			}
			else
			{
				board.SetTempControllerMode(TempControllerMode.FanOnly);
				board.SetPower(false);
				board.SetFanDutyCycle(0, 0);
			}
		}

		/// <summary>
		/// Tries up to four times; the first three failures are logged and the fourth is rethrown.
		/// It returns the value written to the third out argument.
		/// </summary>
		public override decimal ReadTemperature()
		{
			decimal mtChuckTemperature=0;
			decimal refTemperature = 0;
			decimal lidTemperature = 0;

			for (int i = 0; i < 4; i++)
			{
				try
				{
					this.board.ReadTemperatures(out mtChuckTemperature, out lidTemperature, out refTemperature);
				}
				catch (System.Exception ex)
				{
					if(i <3)
						Logger.Log.Append($"Read Temperature Error [try {i+1}] {ex.Message}");
					else
						throw ex;
					continue;
				}
				break;
			}

			return refTemperature;
		}

		/// <summary>
		/// Uses the same four-attempt retry as ReadTemperature.
		/// </summary>
		public override void SetTemperature(decimal temp)
		{
			for (int i = 0; i < 4; i++)
			{
				try
				{
					this.board.SetTargetTemp(temp);
				}
				catch (System.Exception ex)
				{
					if(i <3)
						Logger.Log.Append($"Set Temperature Error [try {i+1}] {ex.Message}");
					else
						throw ex;
					continue;
				}
				break;
			}
		}

		public override int ReadTemperatureInterval()
		{
			return 200;
		}

		/// <summary>
		/// Maps a stored protocol value to the board rate; with the default table, 10 sends 2.5.
		/// </summary>
		public override void SetRamp(int ramp)
		{
			for (int i = 0; i < 4; i++)
			{
				try
				{
					this.board.SetRampRate((decimal)FindBestRampRate(ramp).ActualRampRate);
				}
				catch (System.Exception ex)
				{
					if(i <3)
						Logger.Log.Append($"Set Ramp Rate Error [try {i+1}] {ex.Message}");
					else
						throw ex;
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// Picks the entry whose StoredRampRate is nearest; the strict comparison keeps the first
		/// of any tie. With the defaults, 15 is 5 from both 10 and 20 and picks 10, 25 picks 20,
		/// and -5 picks 1.
		/// </summary>
		public ProtocolRampRate FindBestRampRate(int storedValue)
		{
			if (rampRatesConfig == null || rampRatesConfig.Rates == null || rampRatesConfig.Rates.Count == 0 || storedValue == 0)
				return defaultRate;
			int diff = int.MaxValue;
			ProtocolRampRate closest = null;
			foreach (ProtocolRampRate rate in rampRatesConfig.Rates)
			{
				if (Math.Abs(rate.StoredRampRate - storedValue) < diff)
				{
					closest = rate;
					diff = Math.Abs(rate.StoredRampRate - storedValue);
				}
			}
			return closest;
		}

		public override bool ConvertDesignToActualTemperature(decimal design_temperature, ref decimal actual_temperature)
		{			
			// The conversion runs through double precision, and the method always reports success.
			actual_temperature = (decimal)hardwareConfig.GetChipToChuckTemperature((double)design_temperature);
			return true;
		}

		public override bool ConvertActualToDesignTemperature(decimal actual_temperature, ref decimal design_temperature)
		{			
			design_temperature = (decimal)hardwareConfig.GetChuckToChipTemperature((double)actual_temperature);
			return true;
		}

		/// <summary>
		/// The design limits are the cycler limits unchanged.
		/// </summary>
		public override decimal GetMaxDesignTemperature(decimal maxTCTemperature)
		{
			return maxTCTemperature;
		}

		public override decimal GetMinDesignTemperature(decimal minTCTemperature)
		{
			return minTCTemperature;
		}

		public override bool CanReadVacuum
		{
			get
			{
				return true;
			}
		}

		public override bool SkipCompensation
		{
			get
			{
				return true;
			}
		}

		public override bool IsVacuumSensed()
		{
			// Reads the board directly, with no retry, unlike ReadVacuum below.
			return board.ReadVacuum() < hardwareConfig.VacuumThreshold;
		}

		public override decimal VacuumValue()
		{
			// Maps the reading linearly and clamps it to the range -101.5 to 0. A reading of 14.7
			// gives 0, 10 gives about -32.41, and any reading above 14.7 gives 0.
			return Math.Max(-101.5M, Math.Min(0M, 6.894757293168361M * (board.ReadVacuum() - 14.7M)));
		}

		public override bool IsAtmSensed()
		{
			// True only for readings strictly between 10 and 18.
			return Math.Abs(board.ReadVacuum() - 14.0M) < 4.0M;
		}

		/// <summary>
		/// Uses the same four-attempt retry and returns the reading as a double.
		/// </summary>
		public override double ReadVacuum()
		{
			double p=0;
			for (int i = 0; i < 4; i++)
			{
				try
				{
					p = (double)this.board.ReadVacuum();
				}
				catch (System.Exception ex)
				{
					if(i <3)
						Logger.Log.Append($"Read Vacuum Error [try {i+1}] {ex.Message}");
					else
						throw ex;
					continue;
				}
				break;
			}

			return p;
		}

	}

	/// <summary>
	/// FindBestRampRate matches StoredRampRate against protocol values, and ActualRampRate is what
	/// SetRamp sends to the board.
	/// </summary>
	[Serializable]
	public class ProtocolRampRate
	{
		public double ActualRampRate { get; set; }
		public int StoredRampRate { get; set; }
		public string Name { get; set; }
		public string SmallName { get; set; }
	}

	/// <summary>
	/// Loaded from and saved to XML through Storage; the public setter lets loading replace the
	/// list, and FindBestRampRate copes with a null or empty list.
	/// </summary>
	[Serializable]
	public class RampRatesConfiguration
	{
		public RampRatesConfiguration()
		{
		}

		List<ProtocolRampRate> rates = new List<ProtocolRampRate>();

		public List<ProtocolRampRate> Rates
		{
			get
			{
				return rates;
			}
			set
			{
				rates = value;
			}
		}

		/// <summary>
		/// Four entries in rising StoredRampRate order; the 10/2.5 entry matches defaultRate.
		/// </summary>
		public static RampRatesConfiguration CreateDefaultConfiguration()
		{
			RampRatesConfiguration config = new RampRatesConfiguration();
			config.rates.Add(new ProtocolRampRate { StoredRampRate = 1, ActualRampRate = 1, Name = "Slow 1C/s" });
			config.rates.Add(new ProtocolRampRate { StoredRampRate = 10, ActualRampRate = 2.5, Name = "Normal 2.5C/s" });
			config.rates.Add(new ProtocolRampRate { StoredRampRate = 20, ActualRampRate = 4, Name = "Medium 4C/s" });
			config.rates.Add(new ProtocolRampRate { StoredRampRate = 30, ActualRampRate = 6, Name = "Fast 6C/s" });
			return config;
		}
	}
}
