/*
 * Sends named text commands to a microcontroller that runs temperature, fan, vacuum and EEPROM
 * functions. Each public operation builds a CommandMessage from a command name and positional
 * parameters, binds it to the most recently added MessageInterface, and runs it synchronously
 * through one SyncCommandMessageHandler, then reads the reply's parameters by index. Many commands
 * share a name and are told apart by a leading character parameter, such as temp with M, T, H or
 * R. The device passes on the handler's CommunicationError and MessageReceived events. It keeps a
 * few last-set values and the firmware version from QueryConfiguration, which gates the ADC
 * calibration read and the EEPROM begin and end commands.
 */
using System;
using System.Collections.Generic;

namespace FirmwareInterface
{
    public class MicrocontrollerDevice : HardwareDevice
    {
        /// <summary>
        /// Both constructors hand this same list object to the handler, and AddMessageInterface
        /// appends to it.
        /// </summary>
        List<MessageInterface> messageInterfaces = new List<MessageInterface>();
        SyncCommandMessageHandler messageHandler;
        /// <summary>
        /// Every command is bound to this interface. AddMessageInterface replaces it, so commands
        /// go through the last interface added.
        /// </summary>
        MessageInterface messageInterface;

        string firmwareVersion;

        /// <summary>
        /// Stays 1 until QueryConfiguration reads the first getconf value.
        /// </summary>
        public int SetupCount { get { return setupCount; } }
        /// <summary>
        /// Null until QueryConfiguration stores the firmware's version number as decimal text, for
        /// example "24".
        /// </summary>
        public string FirmwareVersion { get { return firmwareVersion; } }

        /// <summary>
        /// Starts at 25.0 and changes only through this setter, since no command in this class
        /// writes it.
        /// </summary>
        public double LastChuckTemp { get { return lastChuckTemp; } set { lastChuckTemp = value; } }
        /// <summary>
        /// Holds the requested, uncorrected rate from the last SetRampRate, and 2.0 before that.
        /// </summary>
        public decimal LastRampRate { get { return lastRampRate; } }

        /// <summary>
        /// Zero until a SetOverdriveFactor call gets past Execute.
        /// </summary>
        public decimal LastOverdriveFactor { get { return lastOverdriveFactor; } }


        public event EventHandler CommunicationError;

        public event MessageReceivedEventHandler MessageReceived;

        int setupCount = 1;
        double lastChuckTemp = 25.0;
        decimal lastRampRate = 2.0m;
        decimal lastOverdriveFactor;

        // factors to convert specified ramp rates to actual ramp rates
        decimal heat_ramprate_delta;
        /// <summary>
        /// Both deltas default to zero, so GetCorrectedRampRates passes the requested rate through
        /// unchanged until SetRampRateDelta is called.
        /// </summary>
        decimal cool_ramprate_delta;

        decimal lastHeatingAdjust = 0m;
        decimal lastCoolingAdjust = 0m;
        /// <summary>
        /// Starts with an empty interface list, so commands have no interface to bind to until
        /// AddMessageInterface is called.
        /// </summary>
        public MicrocontrollerDevice()
        {
            messageHandler = new SyncCommandMessageHandler(messageInterfaces);
            messageHandler.CommunicationError += new EventHandler(messageHandler_CommunicationError);
            messageHandler.MessageReceived += new MessageReceivedEventHandler(messageHandler_MessageReceived);
        }

        /// <summary>
        /// Ignores null. Otherwise it makes the given interface current for later commands, adds it
        /// to the handler's list, then calls StartReceive on the handler.
        /// </summary>
        public void AddMessageInterface(MessageInterface messageInterface)
        {
            if (messageInterface == null) return;
            this.messageInterface = messageInterface;
            messageInterfaces.Add(messageInterface);
            messageHandler.StartReceive();
        }

        /// <summary>
        /// Registers the interface and wires up the handler like the parameterless constructor,
        /// but, unlike AddMessageInterface, it does not call StartReceive.
        /// </summary>
        public MicrocontrollerDevice(MessageInterface messageInterface)
        {
            this.messageInterface = messageInterface;
            messageInterfaces.Add(messageInterface);
            messageHandler = new SyncCommandMessageHandler(messageInterfaces);
            messageHandler.CommunicationError += new EventHandler(messageHandler_CommunicationError);
            messageHandler.MessageReceived += new MessageReceivedEventHandler(messageHandler_MessageReceived);
        }

        /// <summary>
        /// Raises the device's own event again with the handler's sender and arguments unchanged,
        /// so subscribers see the handler as sender.
        /// </summary>
        private void messageHandler_MessageReceived(object sender, MessageEventArgs e)
        {
            if (MessageReceived != null)
                MessageReceived(sender, e);
        }

        void messageHandler_CommunicationError(object sender, EventArgs e)
        {
            if (CommunicationError != null)
                CommunicationError(sender, e);
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare by target and method.
        /// The handler is then disposed. HardwareDevice calls this only once, on explicit Dispose.
        /// </summary>
        protected override void Cleanup()
        {
            messageHandler.CommunicationError -= new EventHandler(messageHandler_CommunicationError);
            messageHandler.MessageReceived -= new MessageReceivedEventHandler(messageHandler_MessageReceived);
            messageHandler.Dispose();
        }

        /// <summary>
        /// Round-trip check: sends 34, 0.45 and 'Y', and throws MicrocontrollerDeviceException
        /// unless the reply holds exactly these three values in the same order and types.
        /// </summary>
        public void VerifyEcho()
        {
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new IntParameter(34));
            message.Parameters.Add(new DecimalParameter(0.45m));
            message.Parameters.Add(new CharParameter('Y'));
            message.Name = "echo";
            CommandMessageResult result = messageHandler.Execute(message);
            if (result.Parameters.Count != 3)
            {
                throw new MicrocontrollerDeviceException("Invalid parameter count in echo answer");
            }
            else
            {
                if (result.Parameters[0] is IntParameter)
                {
                    if ((result.Parameters[0] as IntParameter).Value != 34)
                    {
                        throw new MicrocontrollerDeviceException("Invalid parameter value in echo answer");
                    }
                }
                else
                {
                    throw new MicrocontrollerDeviceException("Invalid parameter type in echo answer");
                }
                if (result.Parameters[1] is DecimalParameter)
                {
                    if ((result.Parameters[1] as DecimalParameter).Value != 0.45m)
                    {
                        throw new MicrocontrollerDeviceException("Invalid parameter value in echo answer");
                    }
                }
                else
                {
                    throw new MicrocontrollerDeviceException("Invalid parameter type in echo answer");
                }
                if (result.Parameters[2] is CharParameter)
                {
                    if ((result.Parameters[2] as CharParameter).Character != 'Y')
                    {
                        throw new MicrocontrollerDeviceException("Invalid parameter value in echo answer");
                    }
                }
                else
                {
                    throw new MicrocontrollerDeviceException("Invalid parameter type in echo answer");
                }
            }

        }

        /// <summary>
        /// Parameter 0 of the reply is the setup count and parameter 1 the firmware version as an
        /// integer. Replies here and below are read by position with as-casts, so a missing or
        /// differently typed parameter ends in an exception, not a default value.
        /// </summary>
        public void QueryConfiguration()
        {
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Name = "getconf";
            CommandMessageResult result = messageHandler.Execute(message);
            setupCount = (result.Parameters[0] as IntParameter).Value;
            int firmVer = (result.Parameters[1] as IntParameter).Value;
            firmwareVersion = firmVer.ToString();
        }

        /// <summary>
        /// Both outputs stay 0 when the version is below 24, not numeric, or not yet queried.
        /// Convert.ToInt32 turns a null string into 0, and a non-numeric string throws into the
        /// catch.
        /// </summary>
        public void ReadADCCalibration(out int gain, out int offset)
        {
            gain = 0;
            offset = 0;
            try
            {
                if (Convert.ToInt32(firmwareVersion) < 24)
                    return;
            }
            catch
            {
                return;
            }
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            // 'C' selects the calibration values. The reply gives gain first, then offset.
            message.Parameters.Add(new CharParameter('C'));
            message.Name = "getraw";
            CommandMessageResult result = messageHandler.Execute(message);
            gain = (result.Parameters[0] as IntParameter).Value;
            offset = (result.Parameters[1] as IntParameter).Value;
        }

        //New in firmware 18
        public void ReadFanStatus(out int fanA, out int fanB, out int fanC)
        {
            // getraw with 'F' returns one integer per fan, read in the order A, B, C.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('F'));
            message.Name = "getraw";
            CommandMessageResult result = messageHandler.Execute(message);
            fanA = (result.Parameters[0] as IntParameter).Value;
            fanB = (result.Parameters[1] as IntParameter).Value;
            fanC = (result.Parameters[2] as IntParameter).Value;
        }

        //New in firmware 18
        public void SetFanDutyCycle(int fanIndex, decimal dutyCycle)
        {
            // Sends the fan index and duty cycle unchanged, with no range checked here.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new IntParameter(fanIndex));
            message.Parameters.Add(new DecimalParameter(dutyCycle));
            message.Name = "fan";
            messageHandler.Execute(message);
        }

        //New in firmware 18.
        public void SetLidFanSpeed(int targetFrequency)
        {
            // Uses the cal command with subcommand 'F' and sends the target frequency as an
            // integer.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('F'));
            message.Parameters.Add(new IntParameter(targetFrequency));
            message.Name = "cal";
            messageHandler.Execute(message);
        }

        //New in firmware 18
        public void SetLidFanControl(bool on)
        {
            // Sent as temp 'B', with 1 for on and 0 for off.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('B'));
            message.Parameters.Add(new IntParameter(on ? 1 : 0));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 18
        public void SetHeaterRingDutyCycle(decimal dutyCycle)
        {
            // The duty cycle is the only parameter of the ring command.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new DecimalParameter(dutyCycle));
            message.Name = "ring";
            messageHandler.Execute(message);
        }

        //New in firmware 18
        public void SetTECDutyCycle(decimal dutyCycle, bool heat, int pulseDuration)
        {
            // The sign carries the direction: heating sends the duty cycle as given and cooling
            // negates it, so 0.3 for cooling goes out as -0.3. pulseDuration follows as an
            // integer.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new DecimalParameter(heat ? dutyCycle : -dutyCycle));
            message.Parameters.Add(new IntParameter(pulseDuration));
            message.Name = "tec";
            messageHandler.Execute(message);
        }

        //New in firmware 11
        public void SetTempControllerMode(TempControllerMode mode)
        {
            // Sends the enum's numeric value, so the gapped TempControllerMode values 0, 1, 4, 7
            // and 10 reach the firmware unchanged.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('M'));
            message.Parameters.Add(new IntParameter((int)mode));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 11
        public void SetTempControllerDisplayMode(int mode)
        {
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('D'));
            message.Parameters.Add(new IntParameter(mode));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 14
        public void SetTempControllerDisplayMode(int mode, int decimation)
        {
            // Same as the one-argument overload, with the decimation count added after the mode.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('D'));
            message.Parameters.Add(new IntParameter(mode));
            message.Parameters.Add(new IntParameter(decimation));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 11
        public void SetTargetTemp(decimal targetTemp)
        {
            // temp 'T' carries the target temperature as a decimal.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('T'));
            message.Parameters.Add(new DecimalParameter(targetTemp));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 11
        public void SetRampRate(decimal rampRate)
        {
            // Sends separately corrected heating and cooling rates under temp 'H'. lastRampRate
            // stores the uncorrected request, and only after Execute returns.
            decimal corrected_heat_ramprate;
            decimal corrected_cool_ramprate;

            corrected_heat_ramprate = 0.0m;
            corrected_cool_ramprate = 0.0m;

            GetCorrectedRampRates(rampRate, out corrected_heat_ramprate, out corrected_cool_ramprate);
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('H'));
            message.Parameters.Add(new DecimalParameter(corrected_heat_ramprate));
            message.Parameters.Add(new DecimalParameter(corrected_cool_ramprate));
            message.Name = "temp";
            messageHandler.Execute(message);
            lastRampRate = rampRate;
        }

        public void SetRampRateDelta(decimal arg_heat_ramprate_delta, decimal arg_cool_ramprate_delta)
        {
            heat_ramprate_delta = arg_heat_ramprate_delta;
            cool_ramprate_delta = arg_cool_ramprate_delta;
        }

        /// <summary>
        /// Scales each delta by the requested rate over 5.5 and adds the result to the rate.
        /// Example: rate 2.0 with heat delta 0.55 gives 2.0 + 0.55 * 2.0 / 5.5 = 2.2. A delta of 0
        /// leaves the rate as it is.
        /// </summary>
        void GetCorrectedRampRates(decimal rampRate, out decimal corr_heat_ramprate, out decimal corr_cool_ramprate)
        {
            corr_heat_ramprate = rampRate + heat_ramprate_delta * rampRate / 5.5m;
            corr_cool_ramprate = rampRate + cool_ramprate_delta * rampRate / 5.5m;
        }
        //New in firmware 12
        public void SetOverdriveFactor(decimal factor)
        {
            // temp 'X' sends the factor, which is stored after the command returns.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('X'));
            message.Parameters.Add(new DecimalParameter(factor));
            message.Name = "temp";
            messageHandler.Execute(message);
            lastOverdriveFactor = factor;
        }

        public void SetHeatingCoolingCurrentAdjust(decimal heatingAdjust, decimal coolingAdjust)
        {
            // temp 'W' sends both adjustments, which are stored only after the command returns.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('W'));
            message.Parameters.Add(new DecimalParameter(heatingAdjust));
            message.Parameters.Add(new DecimalParameter(coolingAdjust));
            message.Name = "temp";
            messageHandler.Execute(message);
            lastHeatingAdjust = heatingAdjust;
            lastCoolingAdjust = coolingAdjust;
        }

        //New in firmware 12
        public void SetHeaterFactors(int index, decimal A, decimal B, decimal C)
        {
            // Uses cal 'H', not temp 'H' as SetRampRate does. Each coefficient is multiplied by
            // 10,000 before sending, so A = 0.0123 goes out as 123.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('H'));
            message.Parameters.Add(new IntParameter(index));
            message.Parameters.Add(new DecimalParameter(A * 1e4m));
            message.Parameters.Add(new DecimalParameter(B * 1e4m));
            message.Parameters.Add(new DecimalParameter(C * 1e4m));
            message.Name = "cal";
            messageHandler.Execute(message);
        }


        //New in firmware 18 - not used, can be used to avoid acquiring heater data at boot time when no TEC is connected
        public void SetHeaterPresence(int index, bool exists)
        {
            // cal 'L' sends the heater index, then 1 for present or 0 for absent.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('L'));
            message.Parameters.Add(new IntParameter(index));
            message.Parameters.Add(new IntParameter(exists ? 1 : 0));
            message.Name = "cal";
            messageHandler.Execute(message);
        }

        //New in firmware 11
        public void SetPower(bool on)
        {
            // Power has two subcommands: 'O' switches on and 'S' switches off.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter(on ? 'O' : 'S'));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 12
        public void SetUseCompensation(bool on)
        {
            // temp 'U' with 1 or 0.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('U'));
            message.Parameters.Add(new IntParameter(on ? 1 : 0));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 12
        public void SetUseHeater(bool on)
        {
            // temp 'K' with 1 or 0.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('K'));
            message.Parameters.Add(new IntParameter(on ? 1 : 0));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 12
        public void SetTempControllerParameters(decimal steadyStateP, decimal steadyStateD)
        {
            // temp 'P' sends steadyStateP, then steadyStateD.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('P'));
            message.Parameters.Add(new DecimalParameter(steadyStateP));
            message.Parameters.Add(new DecimalParameter(steadyStateD));
            message.Name = "temp";
            messageHandler.Execute(message);
        }

        //New in firmware 18
        //First and last readings are not accurate
        public decimal[] ReadRawTemperatures(bool rtd)
        {
            // 'R' is sent when rtd is true and 'T' otherwise. The array has one entry per reply
            // parameter, and every parameter must be a DecimalParameter.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter(rtd ? 'R' : 'T'));
            message.Name = "getraw";
            CommandMessageResult result = messageHandler.Execute(message);
            decimal[] values = new decimal[result.Parameters.Count];
            for (int i = 0; i < values.Length; ++i)
            {
                values[i] = (result.Parameters[i] as DecimalParameter).Value;
            }
            return values;
        }

        //New in Firmware 18
        public decimal ReadVacuum()
        {
            // vac 'R' returns the reading as the reply's first decimal.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('R'));
            message.Name = "vac";
            CommandMessageResult result = messageHandler.Execute(message);
            return (result.Parameters[0] as DecimalParameter).Value;
        }

        //Firmware 18+
        public decimal ReadAmbientTemp()
        {
            //result is a single decimal value (ambient temperature)
            CommandMessage message = new CommandMessage();
            // temp 'A' with no further parameters.
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('A'));
            message.Name = "temp";
            CommandMessageResult result = messageHandler.Execute(message);
            return (result.Parameters[0] as DecimalParameter).Value;
        }

        //Firmware 18+
        public void ReadTemperatures(out decimal chuckTemp, out decimal wellTemp, out decimal targetTemp)
        {
            // The reply order is chuck, well, target, each a decimal.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('R'));
            message.Name = "temp";
            CommandMessageResult result = messageHandler.Execute(message);
            chuckTemp = (result.Parameters[0] as DecimalParameter).Value;
            wellTemp = (result.Parameters[1] as DecimalParameter).Value;
            targetTemp = (result.Parameters[2] as DecimalParameter).Value;
        }

        //new in firmware 13
        public void SetPump(bool isOn)
        {
            // vac 'P' with 1 or 0.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('P'));
            message.Parameters.Add(new IntParameter(isOn ? 1 : 0));
            message.Name = "vac";
            messageHandler.Execute(message);
        }

        //new in firmware 13
        public void SetValve(bool isOn)
        {
            // vac 'V' with 1 or 0.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('V'));
            message.Parameters.Add(new IntParameter(isOn ? 1 : 0));
            message.Name = "vac";
            messageHandler.Execute(message);
        }

        /// <summary>
        /// Does nothing unless the firmware version is above 20. After sending ee 'B' it blocks the
        /// calling thread for 100 ms before returning.
        /// </summary>
        public void BeginEEPROM()
        {
            if (!NeedBEForEEPROM())
                return;

            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('B'));
            message.Name = "ee";
            messageHandler.Execute(message);
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Uses the same version gate as BeginEEPROM and sends ee 'E' with no delay.
        /// </summary>
        public void EndEEPROM()
        {
            if (!NeedBEForEEPROM())
                return;
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('E'));
            message.Name = "ee";
            messageHandler.Execute(message);
        }

        /// <summary>
        /// -1 means not yet computed. NeedBEForEEPROM fills it once and never refreshes it.
        /// </summary>
        int nV = -1;    //firmware version as an int, e.g. 18 for 1.0.02.18, used to determine if we need to issue BE and EE commands
        /// <summary>
        /// Caches the version on first use, so QueryConfiguration must run before the first EEPROM
        /// begin or end call. Otherwise FirmwareVersion is null, Convert.ToInt32 gives 0, and the
        /// cached 0 turns these commands off for the device's lifetime. Versions 21 and up return
        /// true.
        /// </summary>
        private bool NeedBEForEEPROM()
        {
            if (nV < 0)
            {
                try
                {
                    nV = Convert.ToInt32(FirmwareVersion);
                }
                catch (Exception)
                {
                    nV = 0;
                }
            }
            return (nV > 20);
        }

        //New in firmware 21
        public ushort ReadEEPROM(int address)
        {
            // The reply integer is cast to ushort, which in the default unchecked context keeps
            // its low 16 bits.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('R'));
            message.Parameters.Add(new IntParameter(address));
            message.Name = "ee";
            CommandMessageResult result = messageHandler.Execute(message);
            return (ushort)(result.Parameters[0] as IntParameter).Value;
        }

        //New in firmware 21
        public void WriteEEPROM(int address, ushort data)
        {
            // The ushort data widens to int without change before it is sent.
            CommandMessage message = new CommandMessage();
            message.MessageInterface = messageInterface;
            message.Parameters.Add(new CharParameter('W'));
            message.Parameters.Add(new IntParameter(address));
            message.Parameters.Add(new IntParameter(data));
            message.Name = "ee";
            messageHandler.Execute(message);
        }
    }

    //New in firmware 23
    public enum TempControllerPowerStates { Unknown = 2, Off = 0, On = 1}
    /// <summary>
    /// Same numbering as TempControllerPowerStates: Off 0, On 1, Unknown 2.
    /// TCInstrument.VaccumStates numbers its values differently, so the two do not convert by cast.
    /// </summary>
    public enum VacuumStates { Unknown = 2, Off = 0, On = 1}
}
