/*
 * Drives a temperature-controlled device over the text command protocol. Each public operation
 * builds a CommandMessage with a lowercase command name and, mostly, a leading character that
 * selects a sub-function. It then runs the message through a SyncCommandMessageHandler, which
 * blocks until the device answers Done or Error or the timeout passes. Replies come back as typed
 * parameters that the read methods cast by position. Some settings, and the firmware revision from
 * QueryConfiguration, are kept in fields; the revision gates the fan-status read and the EEPROM
 * begin/end commands. Handler events are forwarded to this object's own events.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace FirmwareInterface
{
	public class MicrocontrollerDevice : HardwareDevice
	{
		/// <summary>
		/// Both constructors create it over messageInterfaces; every command in this class goes
		/// through its Execute.
		/// </summary>
		protected SyncCommandMessageHandler messageHandler;
		/// <summary>
		/// Holds the most recently added interface; each command is addressed to it through its
		/// MessageInterface property.
		/// </summary>
		private MessageInterface messageInterface;

	    /// <summary>
        /// Last values set by SetHeatingCoolingCurrentAdjust().
	    /// </summary>
        private decimal lastHeatingAdjust = 0;
        private decimal lastCoolingAdjust = 0;

		/// <summary>
		/// This list instance is passed to the handler's constructor, and AddMessageInterface
		/// appends to it later.
		/// </summary>
		List<MessageInterface> messageInterfaces = new List<MessageInterface>();

		/// <summary>
		/// Stays 1 until QueryConfiguration replaces it with the first integer of the getconf
		/// reply.
		/// </summary>
		private int setupCount = 1;

		public int SetupCount
		{
			get { return setupCount; }
		}

	    /// <summary>
	    /// Null until QueryConfiguration stores the firmware revision as decimal text;
	    /// ReadFanStatus and NeedBEForEEPROM convert it back to an integer.
	    /// </summary>
	    private string firmwareVersion = null;

		public string FirmwareVersion
		{
			get { return firmwareVersion; }
		}
	    /// <summary>
	    /// Only read and written through LastChuckTemp; no command in this class changes it.
	    /// </summary>
	    private double lastChuckTemp = 25; // default "ambient" temperature
		public double LastChuckTemp
		{
			get { return lastChuckTemp; }
            set { lastChuckTemp = value; }
		}
	    /// <summary>
	    /// Holds the uncorrected rate passed to SetRampRate, not the corrected values actually
	    /// sent.
	    /// </summary>
	    private decimal lastRampRate = 2;

	    public decimal LastRampRate
	    {
	        get { return lastRampRate; }
	    }

	    /// <summary>
	    /// Set by SetOverdriveFactor only after the device has answered the command.
	    /// </summary>
	    private decimal lastOverdriveFactor = 0;

	    public decimal LastOverdriveFactor
	    {
	        get { return lastOverdriveFactor; }
	    }

        // updated ramprate calculation for integration with the new totempctrl software
        // The new system implements a non-linear dependence of the temperature ramprate on the
        // thermoelectric cooler current. What that means is that the value set for temp_ramprate is
        // shifted by an increasing (or decreasing) proportional amount for any absolute value for
        // temp_ramprate away from zero. (Thus "zero" is the zero point for this adjustment.)
        // Adjustments are made with the heat_ramprate_delta and cool_ramprate_delta variables.
        // They default to zero (no effect: THIS IS IMPORTANT FOR COMPATIBILIT.) The other nasty thing
        // is that the dependence of these adjustments is ASYMMETRIC. Expander on 'heat' side yields
        // different results from expander on 'cool' side because of how the TECs respond to a polarity
        // reversal
        private decimal heat_ramprate_delta = 0; // ramp up
	    /// <summary>
	    /// Both deltas are used only by GetCorrectedRampRates and take effect on the next
	    /// SetRampRate call.
	    /// </summary>
	    private decimal cool_ramprate_delta = 0; // ramp down

        // cached firmware version number
        // -1 means unknown
	    private int nV = -1;

		/// <summary>
		/// Both events re-raise the handler's events with the handler, not this device, as sender.
		/// </summary>
		public event EventHandler CommunicationError;
		public event MessageReceivedEventHandler MessageReceived;

		/// <summary>
		/// With this constructor the interface list starts empty; AddMessageInterface later
		/// supplies the interface and starts receiving.
		/// </summary>
		public MicrocontrollerDevice()
		{
			this.messageHandler = new SyncCommandMessageHandler(this.messageInterfaces);
			this.messageHandler.CommunicationError += this.messageHandler_CommunicationError;
			this.messageHandler.MessageReceived += this.messageHandler_MessageReceived;
		}
		
		public void AddMessageInterface(MessageInterface messageInterface)
		{
			// A null interface is ignored, leaving the list and the receive state as they were.
			if(messageInterface == null) return;
			this.messageInterface = messageInterface;
			this.messageInterfaces.Add(messageInterface);
            // Receiving starts only once the list holds an interface; calling this again appends
            // another interface and calls StartReceive again.
            this.messageHandler.StartReceive();
		}

		/// <summary>
		/// Registers the interface and subscribes to the handler like the parameterless
		/// constructor, but does not call StartReceive itself.
		/// </summary>
		public MicrocontrollerDevice(MessageInterface messageInterface)
		{
			this.messageInterface = messageInterface; // save it for generating new messages
			this.messageInterfaces.Add(messageInterface);

			// create the message handler with the given communications interface
			this.messageHandler = new SyncCommandMessageHandler(this.messageInterfaces);
			this.messageHandler.CommunicationError += this.messageHandler_CommunicationError;
			this.messageHandler.MessageReceived += this.messageHandler_MessageReceived;
		}

		private void messageHandler_MessageReceived(object sender, MessageEventArgs e)
		{
			// pass the event to the outside world
			if(MessageReceived != null)
				MessageReceived(sender, e);
		}

		/// <summary>
		/// Unsubscribing before Dispose keeps any event raised during disposal from reaching this
		/// device's subscribers.
		/// </summary>
		protected override void Cleanup()
		{
			this.messageHandler.CommunicationError -= this.messageHandler_CommunicationError;
			this.messageHandler.MessageReceived -= this.messageHandler_MessageReceived;
			this.messageHandler.Dispose();
			// do not close the interface, this is done by the application itself.
		}

		private void messageHandler_CommunicationError(object sender, EventArgs e)
		{
			if(CommunicationError != null)
				CommunicationError(sender, e);
		}
		/// <summary>
		/// Round-trip check of the three parameter encodings: the device must answer with exactly
		/// these values, in this order and with the same types, or a MicrocontrollerDeviceException
		/// is thrown.
		/// </summary>
		public void VerifyEcho()
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new IntParameter(34));
			msg.Parameters.Add(new DecimalParameter(0.45m));
			msg.Parameters.Add(new CharParameter('Y'));
			msg.Name = "echo"; // lowercase messages are sent, uppercase are handled and executed

			// Execute throws if the device answers Error or does not answer in time, so the checks
			// below only see Done replies.
			CommandMessageResult result = messageHandler.Execute(msg);

			if(result.Parameters.Count != 3)
				throw new MicrocontrollerDeviceException("Invalid parameter count in echo answer");
			if(result.Parameters[0] is IntParameter)
			{
				if(((IntParameter)result.Parameters[0]).Value != 34)
					throw new MicrocontrollerDeviceException("Invalid parameter value in echo answer");
			} else throw new MicrocontrollerDeviceException("Invalid parameter type in echo answer");

			if(result.Parameters[1] is DecimalParameter)
			{
				// The reply is parsed with the invariant culture, and decimal equality ignores
				// trailing zeros, so an answer of 0.450 still equals 0.45m.
				if(((DecimalParameter)result.Parameters[1]).Value != 0.45m)
					throw new MicrocontrollerDeviceException("Invalid parameter value in echo answer");
			} else throw new MicrocontrollerDeviceException("Invalid parameter type in echo answer");

			if(result.Parameters[2] is CharParameter)
			{
				if(((CharParameter)result.Parameters[2]).Character != 'Y')
					throw new MicrocontrollerDeviceException("Invalid parameter value in echo answer");
			} else throw new MicrocontrollerDeviceException("Invalid parameter type in echo answer");
		}
		
		public void QueryConfiguration()
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Name = "getconf";
			CommandMessageResult result = messageHandler.Execute(msg);

			// Positions are fixed: index 0 is the setup count, index 1 the firmware revision. A
			// short reply or a non-integer at index 0 throws before any field changes; a failure
			// at index 1 leaves setupCount already updated.
			this.setupCount = ((IntParameter)result.Parameters[0]).Value;
            int firmwareRevision = ((IntParameter)result.Parameters[1]).Value;
		    firmwareVersion = firmwareRevision.ToString();
		}
		
		/// <summary>
		/// The fan index and duty cycle are sent as given; the duty cycle goes out rounded to three
		/// decimals.
		/// </summary>
		public void SetFanDutyCycle(int fanIndex, decimal dutyCycle)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new IntParameter(fanIndex));
			msg.Parameters.Add(new DecimalParameter(dutyCycle));
			msg.Name = "fan";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}

        /// <summary>
        /// Returns false without contacting the device unless the cached firmware revision is at
        /// least 24; the three outputs stay 0 in that case.
        /// </summary>
        public bool ReadFanStatus(out int fanLid, out int fanHeatSink, out int fanChassis)
        {
			CommandMessage msg;
        	CommandMessageResult result;
            fanChassis = fanHeatSink = fanLid = 0;

            try
            {
                // Convert.ToInt32 turns a null version, meaning QueryConfiguration has not run,
                // into 0, so that case returns false here; non-numeric text throws and is caught
                // below.
                if (Convert.ToInt32(firmwareVersion) < 24)
				    return false; // old firmware, but known firmware.
            }
            catch
            {
                return false; // unknwon firmware, don't attempt this operation
            }

			msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('F'));
			msg.Name = "getraw";
			
			result = messageHandler.Execute(msg);
        
            // Reply order is lid, heat sink, chassis, and each must be an integer parameter or the
            // cast throws.
            fanLid = ((IntParameter)result.Parameters[0]).Value;
            fanHeatSink = ((IntParameter)result.Parameters[1]).Value;
            fanChassis = ((IntParameter)result.Parameters[2]).Value;
        
            return true; // good data
        }
        
		public void SetLidFanSpeed(int targetFrequency)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('F'));
			msg.Parameters.Add(new IntParameter(targetFrequency));
			msg.Name = "cal";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}
        
        public void SetLidFanControl(bool on)
        // enable, or disable, temperature control of lid fan
        {
            CommandMessage msg = new CommandMessage();
            msg.MessageInterface = this.messageInterface;
            // Here 'B' under temp toggles lid fan control, while 'B' under ee begins EEPROM
            // access.
            msg.Parameters.Add(new CharParameter('B'));
            msg.Parameters.Add(new IntParameter( on ? 1 : 0 ));
            msg.Name = "temp";
            
            CommandMessageResult result = messageHandler.Execute(msg);
        }
		
		public void SetHeaterRingDutyCycle(decimal dutyCycle)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new DecimalParameter(dutyCycle));
			msg.Name = "ring";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}
		
		
		/// <summary>
		/// Direction is carried by the sign: heating sends the duty cycle as is and cooling negates
		/// it, so 0.3 with heat false goes out as -0.3; pulseDuration is sent unchanged.
		/// </summary>
		public void SetTECDutyCycle(decimal dutyCycle, bool heat, int pulseDuration)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new DecimalParameter(heat ? dutyCycle : -dutyCycle));
			msg.Parameters.Add(new IntParameter(pulseDuration));
			msg.Name = "tec";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}

		/// <summary>
		/// Sends the enum's numeric value, so renumbering TempControllerMode changes what the
		/// device receives.
		/// </summary>
		public void SetTempControllerMode(TempControllerMode mode)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('M'));
			msg.Parameters.Add(new IntParameter((int)mode));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}
		
		public void SetTempControllerDisplayMode(int mode)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('D'));
			msg.Parameters.Add(new IntParameter(mode));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}

		
		/// <summary>
		/// Uses the same 'D' sub-function as the one-argument overload, with a third integer for
		/// the decimation.
		/// </summary>
		public void SetTempControllerDisplayMode(int mode, int decimation)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('D'));
			msg.Parameters.Add(new IntParameter(mode));
            msg.Parameters.Add(new IntParameter(decimation));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}
		
		public void SetTargetTemp(decimal targetTemp)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('T'));
			msg.Parameters.Add(new DecimalParameter(targetTemp));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}

		/// <summary>
		/// The device receives separate heating and cooling rates derived from one rate; with both
		/// deltas at zero, both equal rampRate.
		/// </summary>
		public void SetRampRate(decimal rampRate)
		{
            decimal corr_heat_ramprate;
            decimal corr_cool_ramprate;
            GetCorrectedRampRates(rampRate, out corr_heat_ramprate, out corr_cool_ramprate);
			
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('H'));
            msg.Parameters.Add(new DecimalParameter( corr_heat_ramprate )); // heat ramp rate
            msg.Parameters.Add(new DecimalParameter( corr_cool_ramprate) ); // cool ramp rate
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
			
			// Stored only after Execute returns; a timeout or a device error throws first and
			// leaves the previous value.
			lastRampRate = rampRate;
		}

        /// <summary>
        /// Changes only local state; nothing is sent until the next SetRampRate.
        /// </summary>
        public void SetRampRateDelta(decimal arg_heat_ramprate_delta, decimal arg_cool_ramprate_delta)
        {
            heat_ramprate_delta = arg_heat_ramprate_delta;
            cool_ramprate_delta = arg_cool_ramprate_delta;
        }

        /// <summary>
        /// Each rate is rampRate * (1 + delta / 5.5). For example, rampRate 2 with heat delta 1.1
        /// gives 2 + 1.1 * 2 / 5.5 = 2.4, and with delta 0 it stays 2. A rate of -2 gives -2.4, so
        /// the correction moves away from zero in both directions.
        /// </summary>
        private void GetCorrectedRampRates(decimal rampRate, out decimal corr_heat_ramprate, out decimal corr_cool_ramprate)
        {
            corr_heat_ramprate = (rampRate + (heat_ramprate_delta * rampRate / 5.5m));
            // The different parenthesization from the heat line does not change the result, since
            // multiplication and division bind tighter than addition.
            corr_cool_ramprate = (rampRate + (cool_ramprate_delta) * rampRate / 5.5m);
        }

		public void SetOverdriveFactor(decimal factor)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('X'));
			msg.Parameters.Add(new DecimalParameter(factor));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
			
			lastOverdriveFactor = factor;
		}
		
        /// <summary>
        /// For newer devices, which can tweak the "ramp up" and "cool down" power differently.
        /// </summary>
		public void SetHeatingCoolingCurrentAdjust(decimal heatingAdjust, decimal coolingAdjust)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('W'));
			msg.Parameters.Add(new DecimalParameter(heatingAdjust));
			msg.Parameters.Add(new DecimalParameter(coolingAdjust));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
			
			lastHeatingAdjust = heatingAdjust;
			lastCoolingAdjust = coolingAdjust;
		}
		
		/// <summary>
		/// Each factor is multiplied by 10000 before sending, and the wire text keeps three
		/// decimals. So A = 0.00012345 becomes 1.2345 and goes out as 1.234 (rounded to even), and
		/// a factor's digits past the seventh decimal are lost.
		/// </summary>
		public void SetHeaterFactors(int index, decimal A, decimal B, decimal C)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			// Here 'H' under cal selects heater factors, unlike 'H' under temp in SetRampRate.
			msg.Parameters.Add(new CharParameter('H'));
			msg.Parameters.Add(new IntParameter(index));
			msg.Parameters.Add(new DecimalParameter(A * 10000));
			msg.Parameters.Add(new DecimalParameter(B * 10000));
			msg.Parameters.Add(new DecimalParameter(C * 10000));
			msg.Name = "cal";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}

		public void SetHeaterPresence(int index, bool exists)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('L'));
			msg.Parameters.Add(new IntParameter(index));
			msg.Parameters.Add(new IntParameter(exists ? 1 : 0));
			msg.Name = "cal";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}

		public void SetPower(bool on)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			// Power takes no value parameter; the sub-function letter alone chooses on ('O') or
			// off ('S').
			msg.Parameters.Add(new CharParameter(on ? 'O' : 'S'));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}
		
		public void SetUseCompensation(bool on)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('U'));
			msg.Parameters.Add(new IntParameter(on ? 1 : 0));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}

		public void SetUseHeater(bool on)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('K'));
			msg.Parameters.Add(new IntParameter(on ? 1 : 0));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}
		
		/// <summary>
		/// Both gains go out as decimals rounded to three places, so values finer than 0.001 are
		/// rounded.
		/// </summary>
		public void SetTempControllerParameters(decimal steadyStateP, decimal steadyStateD)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('P'));
			msg.Parameters.Add(new DecimalParameter(steadyStateP));
            msg.Parameters.Add(new DecimalParameter(steadyStateD));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}

		public decimal[] ReadRawTemperatures(bool rtd)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter(rtd ? 'R' : 'T')); // T for thermocouple RTD for RTD... duh
			msg.Name = "getraw";
			
			CommandMessageResult result = messageHandler.Execute(msg);
			// The array has as many entries as the reply has parameters, and each parameter must
			// be a decimal or the cast throws InvalidCastException.
			decimal[] temps = new Decimal[result.Parameters.Count];
			for(int i = 0; i < temps.Length; i++)
				temps[i] = ((DecimalParameter)result.Parameters[i]).Value;

			return temps;
		}
		
		public decimal ReadVacuum()
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('R'));
			msg.Name = "vac";
			
			CommandMessageResult result = messageHandler.Execute(msg);
			// The first reply parameter must be a decimal; any further ones are ignored.
			return ((DecimalParameter)result.Parameters[0]).Value;
		}
		
		public decimal ReadAmbientTemp()
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('A'));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
			return ((DecimalParameter)result.Parameters[0]).Value;
		}

		public void ReadTemperatures(out decimal chuckTemp, out decimal wellTemp, out decimal targetTemp)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('R'));
			msg.Name = "temp";
			
			CommandMessageResult result = messageHandler.Execute(msg);
			// Reply positions are fixed: chuck, then well, then target temperature.
			chuckTemp = ((DecimalParameter)result.Parameters[0]).Value;
			wellTemp  = ((DecimalParameter)result.Parameters[1]).Value;
			targetTemp = ((DecimalParameter)result.Parameters[2]).Value;
		}
		
		public void SetPump(bool isOn)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('P'));
			msg.Parameters.Add(new IntParameter(isOn ? 1 : 0));
			msg.Name = "vac";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}
		
		public void SetValve(bool isOn)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('V'));
			msg.Parameters.Add(new IntParameter(isOn ? 1 : 0));
			msg.Name = "vac";
			CommandMessageResult result = messageHandler.Execute(msg);
		}

		/// <summary>
        /// Tells whether the begin/end EEPROM commands are sent, based on the firmware version:
        /// only versions above 20 use them.
		/// </summary>
        private bool NeedBEForEEPROM()
        {
            // The conversion runs once per object. The first result, including 0 for a null or
            // non-numeric version, is kept even if QueryConfiguration later sets a new version.
            if (nV < 0) // not read yet
            {
                try
                {
                    nV = Convert.ToInt32(this.FirmwareVersion);
                }
                catch (Exception)
                {
                    nV = 0;
                }
            }

            // With nV at 20 or lower, including the unknown case mapped to 0, BeginEEPROM and
            // EndEEPROM send nothing.
            return nV > 20;
        }

        /// <summary>
        /// Sends the begin command and then waits 100ms so the firmware can prepare
        /// its parameter memory.
        /// </summary>
        public void BeginEEPROM()
        {
            // When this sends, the reply content is not used, but a device error or timeout still
            // throws from Execute before the sleep.
            if (NeedBEForEEPROM())
            {
                CommandMessage msg = new CommandMessage();
                msg.MessageInterface = this.messageInterface;
                msg.Parameters.Add(new CharParameter('B'));
                msg.Name = "ee";

                // result ignored
                CommandMessageResult result = messageHandler.Execute(msg);

                Thread.Sleep(100);
            }
		}
		
		public void EndEEPROM()
		{
			if (NeedBEForEEPROM())
			{
                CommandMessage msg = new CommandMessage();
                msg.MessageInterface = this.messageInterface;
                msg.Parameters.Add(new CharParameter('E'));
                msg.Name = "ee";

                // result ignored
                CommandMessageResult result = messageHandler.Execute(msg);
            }
		}

		public UInt16 ReadEEPROM(int address)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('R'));
			msg.Parameters.Add(new IntParameter(address));
			msg.Name = "ee";

			CommandMessageResult result = messageHandler.Execute(msg);
			// In the default unchecked context the cast keeps the low 16 bits, so a reply of -1
			// becomes 65535.
			return (UInt16)((IntParameter)result.Parameters[0]).Value;
		}
		
		public void WriteEEPROM(int address, UInt16 data)
		{
			CommandMessage msg = new CommandMessage();
			msg.MessageInterface = this.messageInterface;
			msg.Parameters.Add(new CharParameter('W'));
			msg.Parameters.Add(new IntParameter(address));
			msg.Parameters.Add(new IntParameter(data));
			msg.Name = "ee";
			
			CommandMessageResult result = messageHandler.Execute(msg);
		}
	}
}
