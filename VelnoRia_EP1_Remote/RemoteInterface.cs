/*
 * Drives a remote instrument over a PelmemexClient connection: connecting, loading and engaging a
 * chip (IFC), starting a chip run or project, aborting, retracting, ejecting and reporting status.
 * Most operations send one command and then poll the instrument status about once a second on a
 * worker thread that the caller joins at once. Each poll ends on a target state, on an ERROR event
 * captured by Client_AutomationEvent into LastError, or on a pass limit. Failures are recorded in
 * lastRemoteError and lastRemoteErrorCode and returned as false rather than thrown. Worker
 * exceptions are parked by CatchWorkerError and rethrown by ThrowWorkerError after Join, where the
 * caller's catch records them as FailedToExecuteCommand. Connect must succeed before any
 * instrument call, and ejecting or retracting empty clears the per-chip settings that ReadPlate
 * needs.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Automation;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace VelnoRia_EP1_Remote
{
    /// <summary>
    /// One instance holds one client, one cached device status and one set of error fields. All
    /// operations share remoteDeviceStatus, LastError, lastRemoteError, lastRemoteErrorCode and the
    /// single workerError slot, so a call from a second thread while another operation is polling
    /// would read and overwrite the same state.
    /// </summary>
    public class RemoteInterface
    {
        /// <summary>
        /// All polling loops sleep this long per pass, so the max-sleep counts below are roughly
        /// seconds; the do-while loops run one extra pass.
        /// </summary>
        const int ConstSleepDelay = 1000;           //one second
        /// <summary>
        /// Used only by the chip presence poll in IsIFCPresent. Its do-while runs at most 121
        /// one-second passes before reporting a presence timeout.
        /// </summary>
        const int ConstPrepareInputMaxSleeps = 120; //2 minutes
        /// <summary>
        /// Used only by the final poll in SimpleEject, which waits for EJECTED after the second
        /// Eject call.
        /// </summary>
        const int ConstPrepareOutputMaxSleeps = 120;//2 minutes
        /// <summary>
        /// Shared by the DoLoad, DoEngage and DoRetract polls. Each can run up to 241 one-second
        /// passes, about four minutes, before its timeout message is set.
        /// </summary>
        const int ConstLoadMaxSleeps = 240;         //4 minutes
        /// <summary>
        /// Used by the plain while loops in LoadIFC and SimpleEject that wait for LOADED. They test
        /// count &lt; 120 before each pass, so they run at most 120 passes with no extra one.
        /// </summary>
        const int ConstDisengageMaxSleeps = 120;    //2 minutes
        /// <summary>
        /// Used for the start-of-run waits in ReadPlate and RunProject and for the abort wait in
        /// AbortRun. WaitUntilProtocolRunDone does not use it; it has its own time-based deadline.
        /// </summary>
        const int ConstReadMaxSleeps = 1200;        //20 minutes

        /// <summary>
        /// Default connection target passed to client.Connect. Changing Address, Port or
        /// RelativeAddress after connecting takes effect only on the next Connect or Reset.
        /// </summary>
        const string ConstDefaultAddress = "127.0.0.1";
        const int ConstDefaultPort = 8000;
        const string ConstDefaultRelativeAddress = "velnoriaserver.rem";
        /// <summary>
        /// Cached copy of the instrument state. Every decision in this class reads it only after a
        /// RefreshStatus call in the same method, so this initial value is only what a caller sees
        /// if the very first refresh throws.
        /// </summary>
        PelmemexClient.VelnoRiaStatus remoteDeviceStatus = PelmemexClient.VelnoRiaStatus.OPENING_HARDWARE;
        /// <summary>
        /// Created lazily by Connect and kept across Disconnect and Reset. It stays null until the
        /// first Connect, which is why each public operation tests it for null before use.
        /// </summary>
        PelmemexClient client;

        private string address = ConstDefaultAddress;
        private int port = ConstDefaultPort;
        private string relativeAddress = ConstDefaultRelativeAddress;

        /// <summary>
        /// Name of the most recent ERROR event. It is written by the event handler and cleared by
        /// operations before each command, always through the LastError property and its lock.
        /// </summary>
        private string lastError;
        /// <summary>
        /// Name of the most recent STATUS event. Nothing in this class uses it for decisions; state
        /// checks go through RefreshStatus instead.
        /// </summary>
        private string lastStatus;
        /// <summary>
        /// Human-readable message for the last failed operation, read back through LastRemoteError.
        /// Unlike lastError it has no lock, because only the calling thread and the worker it joins
        /// write it.
        /// </summary>
        private string lastRemoteError;
        /// <summary>
        /// Machine-readable reason paired with lastRemoteError. LoadIFC reads it after DoLoad and
        /// DoEngage to decide whether to eject.
        /// </summary>
        private RemoteInstrumentError lastRemoteErrorCode;
        private string projectSetting = string.Empty;

        /// <summary>
        /// Chip run template name. ReadPlate refuses to run while it is empty, and SimpleEject and
        /// the empty retract in DoRetract reset it to empty.
        /// </summary>
        private string chipRunName = string.Empty;
        /// <summary>
        /// Output folder for ReadPlate and RunProject. It is cleared by the same eject and
        /// empty-retract paths as chipRunName.
        /// </summary>
        private string fileLocation = string.Empty;

        private bool useBarcodeAsName = true;
        /// <summary>
        /// Chooses the load command in DoLoad: an empty value means LoadChip, and any other value
        /// means LoadWithBarcode. After a load reaches LOADED it is replaced by the barcode read
        /// back from the instrument.
        /// </summary>
        private string barcode = string.Empty;
        private bool useAutoExposure = true;

        private decimal referenceDyeExposureTime = 0.3M;
        private decimal probeExposureTime = 2.0M;

        /// <summary>
        /// Separate lock objects mean a status event and an error event never wait on each other.
        /// Each lock guards only one string assignment or read.
        /// </summary>
        private object errorLock = new object();
        private object statusLock = new object();
        /// <summary>
        /// Single slot for an exception thrown on a worker thread. CatchWorkerError writes it on
        /// the worker, and ThrowWorkerError reads and clears it after Join. Join orders the two, so
        /// the calling thread sees the write.
        /// </summary>
        private Exception workerError;

        /// <summary>
        /// Read only after RUNNING is seen in ReadPlate and RunProject. It is reset to false on
        /// eject and on an empty retract, so a value set for one chip does not carry over to the
        /// next.
        /// </summary>
        private bool skipSystemWarmUp = false;
        /// <summary>
        /// Default is 20 minutes.
        /// </summary>
        private TimeSpan maxWaitForSystemReady = new TimeSpan(0, 20, 0);

        /// <summary>
        /// Host name or IP used by Connect. The default is the local loopback address.
        /// </summary>
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public string RelativeAddress
        {
            get { return relativeAddress; }
            set { relativeAddress = value; }
        }

        /// <summary>
        /// Template name sent to RunIFCChipRun by ReadPlate.
        /// </summary>
        public string ChipRunName
        {
            get { return chipRunName; }
            set { chipRunName = value; }
        }

        /// <summary>
        /// Folder sent to RunIFCChipRun and RunIFCProject. ReadPlate requires it to be non-empty,
        /// but RunProject does not check it.
        /// </summary>
        public string FileLocation
        {
            get { return fileLocation; }
            set { fileLocation = value; }
        }

        /// <summary>
        /// Set before LoadIFC to load by barcode. After a successful load it holds the value the
        /// instrument reported. It reads as empty after any eject or empty retract.
        /// </summary>
        public string Barcode
        {
            get { return barcode; }
            set { barcode = value; }
        }

        public bool UseBarcodeAsName
        {
            get { return useBarcodeAsName; }
            set { useBarcodeAsName = value; }
        }

        public bool UseAutoExposure
        {
            get { return useAutoExposure; }
            set { useAutoExposure = value; }
        }

        public float ReferenceDyeExposureTime
        {
            // Stored as decimal; the float conversion can change the value slightly, for example
            // 0.3 read back as a float.
            get { return (float)referenceDyeExposureTime; }
            // Convert.ToDecimal of a float keeps at most seven significant digits, and NaN,
            // infinity or values outside the decimal range throw OverflowException from this
            // setter.
            set { referenceDyeExposureTime = Convert.ToDecimal(value); }
        }

        public float ProbeExposureTime
        {
            // Same float-to-decimal round trip as ReferenceDyeExposureTime.
            get { return (float)probeExposureTime; }
            set { probeExposureTime = Convert.ToDecimal(value); }
        }

        /// <summary>
        /// Raised from Client_AutomationEvent, so it runs on whatever thread the client uses to
        /// deliver events, not necessarily the thread running an operation.
        /// </summary>
        public event EventHandler OnMajorError;

        /// <summary>
        /// Connecting subscribes to automation events and turns the lamp on unless it is locked.
        /// Calling this twice without Disconnect would subscribe the handler twice.
        /// </summary>
        public bool Connect()
        {
            // Stays false unless the client reports connected and the status and lamp calls that
            // follow all complete.
            bool retValue = false;

            try
            {
                // The client is built only once. Later Connect calls, including the one inside
                // Reset, reuse the same instance and only call Connect on it again.
                if (client == null)
                    client = new PelmemexClient("velnoriaremote.rem", 7999);

                // Uses the current Address, Port and RelativeAddress, so changes made since the
                // last connection apply here.
                client.Connect(address, port, relativeAddress);
                if (client.IsConnected)
                {
                    // The handler is attached only when the connection is up. A failed connect
                    // therefore leaves no subscription behind.
                    client.AutomationEvent += new Automation.AutomationEventHandler(Client_AutomationEvent);

                    // Primes remoteDeviceStatus. If this call or a lamp call throws, control goes
                    // to the catch and Connect returns false, even though the connection is open
                    // and the handler is already attached.
                    RefreshStatus();
                    // The lamp is switched on only when it is not locked; a locked lamp is left as
                    // it is.
                    if (!client.IsLampLocked())
                        client.LampOn();

                    // True means connected, status parsed, and the lamp either already locked or
                    // switched on without error.
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported only on the console and as a false return value; no
                // lastRemoteError is set.
                Console.WriteLine(ex.Message);
                // No lastRemoteError or code is recorded on this path; callers only see the false
                // result.
                retValue = false;
            }

            return retValue;
        }

        public string LastError
        {
            // The lock makes each read and write atomic with respect to the event thread. A caller
            // that reads twice may still see two different values.
            get { lock (errorLock) { return lastError; } }
            set { lock (errorLock) { lastError = value; } }
        }

        public string LastStatus
        {
            get { lock (statusLock) { return lastStatus; } }
            set { lock (statusLock) { lastStatus = value; } }
        }

        public string LastRemoteError
        {
            // Null after ResetError. Otherwise it holds the message of the last failure, even if
            // later operations succeeded, because success paths do not clear it.
            get { return lastRemoteError; }
        }

        public RemoteInstrumentError LastRemoteErrorCode
        {
            // Not cleared by successful operations. Only ResetError, or Reset through it, sets it
            // back to NoError.
            get { return lastRemoteErrorCode; }
        }

        public bool SkipSystemWarmUp
        {
            get { return skipSystemWarmUp; }
            // Applies only to the next run that ReadPlate or RunProject starts, and only if that
            // run reaches RUNNING.
            set { skipSystemWarmUp = value; }
        }

        public TimeSpan MaxWaitForSystemReady
        {
            get { return maxWaitForSystemReady; }
            set { maxWaitForSystemReady = value; }
        }

        private void Client_AutomationEvent(Automation.IAutomationServer sender, Automation.AutomationEventHandlerArgs args)
        {
            // Events may arrive on a client thread, which is why LastStatus and LastError go
            // through locks. The polling loops read LastError to detect a failure during a wait.
            if (args.Category == "STATUS")
            {
                // The status name is stored as received and never parsed. Operations rely on
                // RefreshStatus polling GetStatus rather than on this event.
                this.LastStatus = args.Name;
            }
            else if (args.Category == "ERROR")
            {
                // Each ERROR event overwrites the previous one, so when several arrive during one
                // poll only the last is mapped by GetErrorCode and GetErrorDetails.
                this.LastError = args.Name;
                // Only MAJOR_ERROR is forwarded to subscribers; it is passed with null event args.
                if (this.LastError == "MAJOR_ERROR" && OnMajorError != null)
                    OnMajorError(this, null);
            }
        }

        /// <summary>
        /// Returns false before the first Connect as well as after a dropped or closed connection.
        /// </summary>
        public bool IsConnected()
        {
            if (client == null)
                return false;

            // Delegates to the client, so a connection that drops without an event shows up here
            // on the next call.
            return client.IsConnected;
        }

        /// <summary>
        /// Keeps the client instance so that a later Connect can reuse it. Exceptions are logged
        /// and then rethrown to the caller.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (client != null)
                {
                    if (client.IsConnected)
                    {
                        // If this refresh throws, the handler is not removed, client.Disconnect is
                        // not reached, and the exception propagates.
                        RefreshStatus();

                        // The handler is removed only while connected; after a dropped connection
                        // it stays subscribed.
                        client.AutomationEvent -= Client_AutomationEvent;
                    }
                    // Called whether or not the client still reports connected, so a half-open
                    // connection is also closed.
                    client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Rethrowing with "throw ex" resets the stack trace. Reset catches it and returns
                // false.
                throw ex;
            }
        }

        /// <summary>
        /// Runs Disconnect, Connect and ResetError in that order and reports only whether the
        /// reconnect worked.
        /// </summary>
        public bool Reset()
        {
            try
            {
                // If Disconnect throws, the catch returns false before Connect is attempted, and
                // the error state is not reset.
                Disconnect();
                // Reuses the existing client instance, and on success attaches the event handler
                // again.
                bool retValue = Connect();
                // Errors are cleared after reconnecting, so a failed reconnect still ends with
                // NoError, and only the false return value shows the failure.
                ResetError();
                return retValue;
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// First half of LoadIFC: it starts only from EJECTED and returns true only when the chip
        /// reaches LOADED and passes the IFC support, shuttle cover and light box checks. Every
        /// failure leaves its reason in lastRemoteError and lastRemoteErrorCode for LoadIFC to act
        /// on.
        /// </summary>
        bool DoLoad()
        {
            bool retValue = false;

            // Clearing LastError before sending a command means a stale error event cannot end the
            // new poll early.
            LastError = null;
            try
            {
                // Any exception from the status query, including an unknown status name, ends in
                // the catch as FailedToExecuteCommand.
                RefreshStatus();

                // A load is only sent from the ejected state. Any other state fails right away
                // with a message naming that state, and no command is sent.
                if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.EJECTED)
                {
                    // The device call runs on a new thread that is joined right away, so the
                    // caller still blocks; the new thread copies the caller's thread name. Results
                    // come back only through the captured retValue and the lastRemote* fields.
                    Thread threadProcess = new Thread(CatchWorkerError(
                    () =>
                    {
                        Automation.ExecuteResult result;
                        // Reads the field, not the property, so the choice uses the value set
                        // before LoadIFC. An empty string and null both select the plain LoadChip
                        // command.
                        if (string.IsNullOrEmpty(this.barcode))
                        {
                            result = client.LoadChip();
                        }
                        else
                        {
                            result = client.LoadWithBarcode(barcode);
                        }

                        // Only an OK result starts the poll. Any other result is reported with its
                        // value in the message.
                        if (result == Automation.ExecuteResult.OK)
                        {
                            // Trace: count goes 1, 2, … 241, with one sleep and one status refresh
                            // per pass. The loop leaves early on LOADED or on an error event, and
                            // otherwise falls through to the timeout after about four minutes.
                            int count = 0;
                            do
                            {
                                Thread.Sleep(ConstSleepDelay);
                                count++;
                                RefreshStatus();
                                // LOADED alone is not success. The barcode is read back, then IFC
                                // support, shuttle cover and light box are checked in that order,
                                // and the first failing check sets the error code that LoadIFC
                                // uses to decide whether to eject.
                                if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED)
                                {
                                    // Overwrites the caller's barcode with the instrument's
                                    // reading, so later messages and Barcode show what was
                                    // actually scanned.
                                    this.Barcode = client.GetBarcode();
                                    if (!client.IsIFCSupported())
                                    {
                                        lastRemoteError = string.Format("IFC {0} is not supported", this.Barcode);
                                        // An unsupported chip is mapped to UnknownBarcode, one of
                                        // the codes for which LoadIFC ejects the shuttle.
                                        lastRemoteErrorCode = RemoteInstrumentError.UnknownBarcode;
                                        retValue = false;

                                    }
                                    else if (client.IsShuttleCoverOpen())
                                    {
                                        lastRemoteError = string.Format("Shuttle cover is open");
                                        lastRemoteErrorCode = RemoteInstrumentError.ShuttleCoverOpen;
                                        retValue = false;
                                    }
                                    else if (client.IsLightBoxOpen())
                                    {
                                        lastRemoteError = string.Format("Light box is open");
                                        lastRemoteErrorCode = RemoteInstrumentError.LightBoxOpen;
                                        retValue = false;
                                    }
                                    else
                                    {
                                        retValue = true;
                                    }
                                    // This return leaves only the worker lambda. DoLoad then
                                    // continues after Join and returns the retValue that the
                                    // lambda captured.
                                    return;
                                }
                                else if (LastError != null)
                                {
                                    // GetErrorDetails joins the event name with the instrument's
                                    // error text. GetErrorCode maps the event name, and LoadIFC
                                    // uses that code to choose between ejecting and leaving the
                                    // shuttle.
                                    lastRemoteError = this.GetErrorDetails();
                                    lastRemoteErrorCode = this.GetErrorCode();
                                    Console.WriteLine(lastRemoteError);
                                    retValue = false;
                                    return;
                                }
                            } while (count <= ConstLoadMaxSleeps);

                            // Reached after the last allowed pass without LOADED and without an
                            // error event.
                            lastRemoteError = "DoLoad exceeded timeout.";
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            Console.WriteLine(lastRemoteError);
                            retValue = false;
                        }
                        else
                        {
                            lastRemoteError = string.Format("Failed to DoLoad with result {0}", result);
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            Console.WriteLine(lastRemoteError);
                            retValue = false;
                        }
                    }
                    )) { Name = Thread.CurrentThread.Name };

                    threadProcess.Start();
                    threadProcess.Join();
                    // Rethrows any exception the lambda hit, such as a status name that does not
                    // parse, so the catch below records it instead of DoLoad returning a stale
                    // retValue.
                    ThrowWorkerError();
                }
                else
                {
                    // remoteDeviceStatus here is the state read just above, for example "Failed
                    // DoLoad from 'LOADED'" when a chip is already in.
                    lastRemoteError = string.Format("Failed DoLoad from '{0}'", remoteDeviceStatus);
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    retValue = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, from this thread or rethrown from the worker, replaces whatever
                // code the worker may have set with FailedToExecuteCommand.
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Second half of LoadIFC: it starts only from LOADED, sends Engage, and waits for ENGAGED
        /// with the same four-minute pass limit as DoLoad.
        /// </summary>
        bool DoEngage()
        {
            bool retValue = false;

            LastError = null;

            try
            {
                RefreshStatus();
                if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED)
                {
                    Thread threadProcess = new Thread(CatchWorkerError(
                    () =>
                    {
                        // A non-OK result goes to the else branch, which records the state read
                        // before the command.
                        if (client.Engage() == ExecuteResult.OK)
                        {
                            int count = 0;
                            do
                            {
                                Thread.Sleep(ConstSleepDelay);
                                count++;
                                RefreshStatus();
                                // ENGAGED is the only success state. LOADED or any other state
                                // keeps the poll going until an error event or the pass limit.
                                if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.ENGAGED)
                                {
                                    retValue = true;
                                    return;
                                }
                                else if (LastError != null)
                                {
                                    // The codes mapped here, such as ChipHasTape and
                                    // InsufficientVacuum, are the ones LoadIFC inspects after a
                                    // failed engage to decide on recovery.
                                    lastRemoteError = this.GetErrorDetails();
                                    lastRemoteErrorCode = this.GetErrorCode();
                                    Console.WriteLine(lastRemoteError);
                                    retValue = false;
                                    return;
                                }
                            } while (count <= ConstLoadMaxSleeps);

                            // Reached after up to 241 passes without ENGAGED and without an error
                            // event.
                            lastRemoteError = "DoEngage exceeded timeout.";
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            Console.WriteLine(lastRemoteError);
                            retValue = false;
                        }
                        else
                        {
                            lastRemoteError = string.Format("Failed to DoEngage from '{0}'", remoteDeviceStatus);
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            Console.WriteLine(lastRemoteError);
                            retValue = false;
                        }
                    })) { Name = Thread.CurrentThread.Name };
                    threadProcess.Start();
                    threadProcess.Join();
                    ThrowWorkerError();
                }
                else
                {
                    // DoEngage is only reached after a successful DoLoad, but the state is read
                    // again here, so an unexpected state still produces a message instead of a
                    // command.
                    lastRemoteError = string.Format("Failed DoEngage from '{0}'", remoteDeviceStatus);
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    retValue = false;
                }
            }
            catch (Exception ex)
            {
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Loads and engages a chip: DoLoad, then DoEngage only if the load succeeded. Some
        /// failures trigger an eject so that the chip is returned. The method returns false
        /// whenever either step fails, even when the follow-up eject succeeds.
        /// </summary>
        public bool LoadIFC()
        {
            bool retValue = false;

            // Cleared so that an error event from an earlier operation cannot end the first poll
            // in DoLoad.
            LastError = null;
            try
            {
                // The connection check comes before any command; a disconnected client produces
                // "Not connected." with FailedToExecuteCommand.
                if (client != null && client.IsConnected)
                {
                    retValue = DoLoad();
                    if (retValue)
                    {
                        // Engage is attempted only after a load that passed all three checks.
                        retValue = DoEngage();
                        if (!retValue)
                        {
                            // Only tape and vacuum failures get the recovery path: wait up to 2
                            // minutes for the thermal cycler to return to LOADED, then eject.
                            // preErr keeps the original reason so that an eject failure is
                            // appended to it rather than replacing it.
                            if (LastRemoteErrorCode == RemoteInstrumentError.ChipHasTape ||
                                lastRemoteErrorCode == RemoteInstrumentError.InsufficientVacuum)
                            {
                                string preErr = LastRemoteError;
                                Console.WriteLine(lastRemoteError + ": eject the shuttle.");
                                // The wait loop tests its condition before sleeping, so if the
                                // instrument is already LOADED here no time is spent waiting.
                                RefreshStatus();
                                int count = 0;
                                // Trace: at most 120 one-second passes. An instrument that stays
                                // ENGAGED or in any other non-LOADED state for the whole two
                                // minutes leads to the timeout branch below without an eject.
                                while (remoteDeviceStatus != PelmemexClient.VelnoRiaStatus.LOADED && count < ConstDisengageMaxSleeps)
                                {
                                    count++;
                                    Thread.Sleep(ConstSleepDelay);
                                    RefreshStatus();
                                }

                                if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED)
                                {
                                    // SimpleEject refreshes the status itself. Seeing LOADED, it
                                    // skips the disengage step and only sends the final Eject.
                                    if (!SimpleEject())
                                    {
                                        // Example: "CHIP_TAPE_DETECTED: <instrument text>,
                                        // SimpleEject exceeded timeout.". The code becomes the one
                                        // SimpleEject set, usually FailedToExecuteCommand, while
                                        // the message keeps the original reason first.
                                        lastRemoteError = preErr + ", " + lastRemoteError;
                                    }
                                }
                                else
                                {
                                    // The code stays ChipHasTape or InsufficientVacuum, and the
                                    // shuttle is left where it is.
                                    lastRemoteError = preErr + ", time out for waiting thermal cycler down";
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed load is ejected only for barcode, cover, light-box errors and,
                        // on EP1 only, for missing or misoriented chips. Other load failures leave
                        // the shuttle where it is.
                        if (LastRemoteErrorCode == RemoteInstrumentError.ReadBarcodeFailed ||
                            LastRemoteErrorCode == RemoteInstrumentError.UnknownBarcode ||
                            LastRemoteErrorCode == RemoteInstrumentError.ShuttleCoverOpen ||
                            LastRemoteErrorCode == RemoteInstrumentError.LightBoxOpen ||
                           (LastRemoteErrorCode == RemoteInstrumentError.NoIFCorWrongOrientation && client.GetInstrumentType() == InstrumentType.EP1))
                        {
                            // When SimpleEject succeeds it does not touch lastRemoteError or
                            // lastRemoteErrorCode, so the load failure's reason and code remain
                            // what the caller sees.
                            string preErr = LastRemoteError;
                            Console.WriteLine(lastRemoteError + ": eject the shuttle.");
                            if(!SimpleEject())
                            {
                                lastRemoteError = preErr + ", " + lastRemoteError;
                            }
                        }
                    }
                }
                else
                {
                    // Not connected is checked before DoLoad, so no command is sent on this path.
                    lastRemoteError = "Not connected.";
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    retValue = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown directly here, for example from GetInstrumentType, are
                // recorded the same way as the sub-steps' own failures.
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Succeeds only when no chip is detected and the shuttle then ends up EJECTED. A chip that
        /// is present is reported as IFCPresent, and the shuttle is not moved.
        /// </summary>
        public bool PrepareForInput()
        {
            if (client != null && client.IsConnected)
            {
                LastError = null;
                // May block for up to about two minutes while the presence check polls the
                // instrument.
                bool? isIfcPresent = IsIFCPresent();
                // A null result means the presence check itself failed, and its error is already
                // recorded.
                if (!isIfcPresent.HasValue)
                {
                    return false;
                }
                else if (isIfcPresent.Value)
                {
                    // LOADED, RUNNING and ENGAGED all count as present, so this branch also covers
                    // a chip that is engaged or running.
                    lastRemoteError = "IFC presents.";
                    lastRemoteErrorCode = RemoteInstrumentError.IFCPresent;
                    Console.WriteLine(lastRemoteError);
                    return false;
                }

                // Because a RUNNING chip already counts as present above, DoEject here never sees
                // RUNNING. It either reports EJECTED at once or goes through SimpleEject.
                return DoEject();
            }
            else
            {
                lastRemoteError = "Not connected.";
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                return false;
            }
        }

        /// <summary>
        /// Mirror of PrepareForInput: it requires a chip to be present and then ejects it so the
        /// shuttle is out with the chip.
        /// </summary>
        public bool PrepareForOutput()
        {
            if (client != null && client.IsConnected)
            {
                LastError = null;
                bool? isIfcPresent = IsIFCPresent();
                if (!isIfcPresent.HasValue)
                {
                    return false;
                }
                else if (!isIfcPresent.Value)
                {
                    // Absence is reported with the same code used for a missing or misoriented
                    // chip during load.
                    lastRemoteError = "IFC not presents.";
                    lastRemoteErrorCode = RemoteInstrumentError.NoIFCorWrongOrientation;
                    Console.WriteLine(lastRemoteError);
                    return false;
                }

                // If the chip is RUNNING, presence is true, but DoEject refuses with "Failed to
                // eject from 'RUNNING'" and returns false.
                return DoEject();
            }
            else
            {
                lastRemoteError = "Not connected.";
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                return false;
            }
        }

        /// <summary>
        /// Read velnoria plate.
        /// </summary>
        public bool ReadPlate(bool waitProtocolRunDone = true)
        {
            // Stays false on the two missing-setting branches, which fall through to the final
            // return without touching the instrument.
            bool retValue = false;

            try
            {
                LastError = null;
                // A missing template or folder only records an error; retValue stays false and the
                // method returns false without touching the instrument.
                if (string.IsNullOrEmpty(ChipRunName))
                {
                    lastRemoteError = "Chip run template has not been defined.";
                    lastRemoteErrorCode = RemoteInstrumentError.ChipRunTemplateNotDefined;
                    Console.WriteLine(lastRemoteError);
                }
                else if (string.IsNullOrEmpty(FileLocation))
                {
                    lastRemoteError = "Chip run folder has not been defined.";
                    lastRemoteErrorCode = RemoteInstrumentError.ChipRunFolderNotDefined;
                    Console.WriteLine(lastRemoteError);
                }
                else if (client != null && client.IsConnected)
                {
                    // Both settings are checked before the connection, so a missing template is
                    // reported even while disconnected.
                    RefreshStatus();
                    // A run can only start from ENGAGED, which in practice means LoadIFC has
                    // succeeded and nothing has ejected the chip since.
                    if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.ENGAGED)
                    {
                        if (client.RunIFCChipRun(ChipRunName, FileLocation) == ExecuteResult.OK)
                        {
                            Thread threadProcess = new Thread(CatchWorkerError(
                            () =>
                            {
                                // Trace: up to 1201 one-second passes, about 20 minutes, waiting
                                // for RUNNING. The loop leaves early on an error event.
                                int count = 0;
                                do
                                {
                                    Thread.Sleep(ConstSleepDelay);
                                    count++;
                                    RefreshStatus();
                                    // RUNNING only confirms that the run started. When
                                    // waitProtocolRunDone is false the method returns true right
                                    // away, and the caller must track completion itself.
                                    if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.RUNNING)
                                    {
                                        retValue = true;
                                        // SkipWait is sent only after RUNNING is seen, so that the
                                        // warm-up skip applies to the run that was just started.
                                        if (SkipSystemWarmUp)
                                        {
                                            client.SkipWait();
                                        }

                                        if (waitProtocolRunDone)
                                        {
                                            // Runs the completion wait from inside this worker
                                            // thread, so one more worker thread is started and
                                            // joined before this one ends.
                                            retValue = WaitUntilProtocolRunDone();
                                        }
                                        return;
                                    }
                                    else if (LastError != null)
                                    {
                                        lastRemoteError = this.GetErrorDetails();
                                        lastRemoteErrorCode = this.GetErrorCode();
                                        Console.WriteLine(lastRemoteError);
                                        retValue = false;
                                        return;
                                    }
                                } while (count <= ConstReadMaxSleeps);

                                // Reached when the run never reported RUNNING within the pass
                                // limit and no error event arrived.
                                lastRemoteError = "Failed to start running chip run.";
                                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                                Console.WriteLine(lastRemoteError);
                                retValue = false;
                            }
                            )) { Name = Thread.CurrentThread.Name };

                            // The caller's thread is blocked here for the whole start wait and,
                            // when waitProtocolRunDone is true, for the whole run.
                            threadProcess.Start();
                            threadProcess.Join();
                            ThrowWorkerError();
                        }
                        else
                        {
                            // Throwing here is caught by the outer handler below, which replaces
                            // the code with FailedToExecuteCommand and returns false, so callers
                            // never see this exception.
                            lastRemoteError = "Failed to run chip run.";
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            throw new Exception(lastRemoteError);

                        }
                    }
                    else
                    {
                        // Example: "Not allow to run chip run from LOADED state." when Engage was
                        // never done.
                        lastRemoteError = string.Format("Not allow to run chip run from {0} state.", remoteDeviceStatus.ToString());
                        lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                        throw new Exception(lastRemoteError);
                    }
                }
                else
                {
                    // Reached only when both settings are present but the client is null or
                    // disconnected.
                    lastRemoteError = "Not connected.";
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // For the exceptions thrown above, ex.Message is the text just stored in
                // lastRemoteError, so the message stays the same and only the code is set again.
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                return false;
            }

            // True only if RUNNING was seen and, when waiting, the run then ended back in LOADED.
            return retValue;
        }

        /// <summary>
        /// Run velnoria project.
        /// </summary>
        public bool RunProject(string protocolFileFullPath, bool waitProtocolRunDone = true)
        {
            // Same flow as ReadPlate, but it runs a project file instead of a chip run template
            // and checks only the path argument.
            bool retValue = false;

            try
            {
                LastError = null;
                // An empty path sets InvalidMethod and returns false without contacting the
                // instrument.
                if (string.IsNullOrEmpty(protocolFileFullPath))
                {
                    // Returns false through the final return, and no command is sent.
                    lastRemoteError = "Empty method name";
                    lastRemoteErrorCode = RemoteInstrumentError.InvalidMethod;
                    Console.WriteLine(lastRemoteError);
                }
                else if (client != null && client.IsConnected)
                {
                    RefreshStatus();
                    // Like ReadPlate, a project can only start from ENGAGED.
                    if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.ENGAGED)
                    {
                        // FileLocation is passed even when it is empty; only the protocol path is
                        // validated here.
                        if (client.RunIFCProject(protocolFileFullPath, FileLocation) == ExecuteResult.OK)
                        {
                            Thread threadProcess = new Thread(CatchWorkerError(
                            () =>
                            {
                                // Same 1201-pass start wait as ReadPlate. The loop ends on
                                // RUNNING, on an error event, or on the pass limit.
                                int count = 0;
                                do
                                {
                                    Thread.Sleep(ConstSleepDelay);
                                    count++;
                                    RefreshStatus();
                                    if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.RUNNING)
                                    {
                                        retValue = true;
                                        if (SkipSystemWarmUp)
                                        {
                                            client.SkipWait();
                                        }

                                        if (waitProtocolRunDone)
                                        {
                                            // The result of the completion wait replaces the true
                                            // set on RUNNING, so a run that later fails makes
                                            // RunProject return false.
                                            retValue = WaitUntilProtocolRunDone();
                                        }
                                        return;
                                    }
                                    else if (LastError != null)
                                    {
                                        lastRemoteError = this.GetErrorDetails();
                                        lastRemoteErrorCode = this.GetErrorCode();
                                        Console.WriteLine(lastRemoteError);
                                        retValue = false;
                                        return;
                                    }
                                } while (count <= ConstReadMaxSleeps);

                                // Timeout text for a project that never reported RUNNING.
                                lastRemoteError = "Failed to start running project.";
                                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                                Console.WriteLine(lastRemoteError);
                                retValue = false;
                            })) { Name = Thread.CurrentThread.Name };

                            threadProcess.Start();
                            threadProcess.Join();
                            ThrowWorkerError();
                        }
                        else
                        {
                            // Thrown and then caught below, which leaves this text with
                            // FailedToExecuteCommand.
                            lastRemoteError = "Failed to run project.";
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            throw new Exception(lastRemoteError);

                        }
                    }
                    else
                    {
                        // Example: "Not allow to run project from EJECTED state." when no chip is
                        // loaded.
                        lastRemoteError = string.Format("Not allow to run project from {0} state.", remoteDeviceStatus.ToString());
                        lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                        throw new Exception(lastRemoteError);
                    }
                }
                else
                {
                    lastRemoteError = "Not connected.";
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // All failures after the argument check end here or in the not-connected branch,
                // both returning false.
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                return false;
            }

            return retValue;
        }

        /// <summary>
        /// Waits for a started run to finish, with a deadline that stretches when the instrument
        /// reports more remaining time. It returns true only when the status returns to LOADED, and
        /// it is called from inside the ReadPlate and RunProject worker threads.
        /// </summary>
        private bool WaitUntilProtocolRunDone()
        {
            bool retValue = false;

            try
            {
                Thread threadProcess = new Thread(CatchWorkerError(
                    () =>
                    {
                        // UTC is used so that local clock changes such as daylight-saving shifts
                        // do not alter the measured wait.
                        DateTime startTime = DateTime.UtcNow;
                        TimeSpan remainedTime = TimeSpan.Zero;

                        //the system may take long time,In the case of system delay, the max sleep count will be exceeded.
                        //We always use the official expect run time to extend the wait time.
                        TimeSpan normalWaitTime = client.GetProtocolRemainedRunTime() + TimeSpan.FromHours(5); //typical velnoria run < 4hrs 
                        // Elapsed time since startTime. It is compared against a remaining-time
                        // budget, so the deadline is measured from the start of the wait, not from
                        // each pass.
                        TimeSpan hasBeenWaited;
                        do
                        {
                            // Unlike the other polls, the first status check happens before any
                            // sleep.
                            RefreshStatus();
                            // A finished run is recognised when the status falls back to LOADED,
                            // which means the chip is still seated but no longer RUNNING.
                            if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED)
                            {
                                // Both a normal finish and an abort end in LOADED, so this branch
                                // does not tell them apart.
                                retValue = true;
                                return;
                            }
                            else if (LastError != null)
                            {
                                // For the save and copy failures the instrument is told to ignore
                                // the failure, but this method still returns false with the mapped
                                // error (Others, because neither name is in GetErrorCode).
                                switch (LastError)
                                {
                                    case "RUN_SAVE_ERROR":
                                        client.IgnoreChipRunSaveFailure();
                                        break;
                                    case "COPY_FAILED":
                                        client.IgnoreChipRunCopyFailure();
                                        break;
                                    default:
                                        break;
                                }

                                // The error event name and the instrument's own text are kept
                                // together in the message.
                                lastRemoteError = this.GetErrorDetails();
                                lastRemoteErrorCode = this.GetErrorCode();
                                Console.WriteLine(lastRemoteError);
                                retValue = false;
                                return;
                            }
                            // Sleeps a fixed two seconds instead of ConstSleepDelay, so this loop
                            // polls half as often as the others.
                            Thread.Sleep(2000);

                            hasBeenWaited = DateTime.UtcNow - startTime;
                            // The remaining time is queried again on every 2-second pass, so a run
                            // that the instrument reports as slower pushes the deadline out.
                            remainedTime = client.GetProtocolRemainedRunTime() + TimeSpan.FromHours(5);
                            // Trace: if the first remaining-time reading is 3 h, normalWaitTime is
                            // 8 h. A later reading of 1 h gives 6 h, which is raised back to 8 h.
                            // A later reading of 4 h gives 9 h, so the wait ends only after 9 h
                            // from the start.
                            if (normalWaitTime > remainedTime)
                                remainedTime = normalWaitTime;

                        } while (!(hasBeenWaited > remainedTime));

                        // The timeout is recorded without a console line, unlike most other
                        // timeouts in this class.
                        lastRemoteError = "Run protocol complete exceed time out.";
                        lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                        retValue = false;
                    })) { Name = Thread.CurrentThread.Name };
                // Started and joined like the other workers. When called from ReadPlate or
                // RunProject, this makes a second level of worker thread.
                threadProcess.Start();
                threadProcess.Join();
                ThrowWorkerError();
            }
            catch (Exception ex)
            {
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Stops a running protocol and waits for LOADED. A call when nothing is running returns
        /// true without sending anything.
        /// </summary>
        public bool AbortRun()
        {
            bool retValue = false;

            try
            {
                LastError = null;

                if (client != null && client.IsConnected)
                {
                    // A status that cannot be parsed throws here and is caught below as
                    // FailedToExecuteCommand.
                    RefreshStatus();
                    // Aborting when not RUNNING counts as success, so repeated aborts are
                    // harmless.
                    if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.RUNNING)
                    {
                        // Only an OK reply starts the wait. Any other reply records "Failed to
                        // abort protocol run." without a console line.
                        if (client.AbortRunProtocol() == ExecuteResult.OK)
                        {
                            Thread threadProcess = new Thread(CatchWorkerError(
                            () =>
                            {
                                // Uses the 20-minute pass limit, up to 1201 one-second passes, to
                                // wait for LOADED after the abort.
                                int count = 0;
                                do
                                {
                                    Thread.Sleep(ConstSleepDelay);
                                    count++;
                                    RefreshStatus();
                                    // A successful abort is confirmed by a return to LOADED, the
                                    // same state used for a normal run end.
                                    if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED)
                                    {
                                        retValue = true;
                                        return;
                                    }
                                    else if (LastError != null)
                                    {
                                        lastRemoteError = this.GetErrorDetails();
                                        lastRemoteErrorCode = this.GetErrorCode();
                                        Console.WriteLine(lastRemoteError);
                                        retValue = false;
                                        return;
                                    }
                                } while (count <= ConstReadMaxSleeps);

                                // Reached when LOADED was not seen within the limit and no error
                                // event arrived.
                                lastRemoteError = "Failed to abort.";
                                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                                retValue = false;
                            }
                            )) { Name = Thread.CurrentThread.Name };

                            threadProcess.Start();
                            threadProcess.Join();
                            ThrowWorkerError();
                        }
                        else
                        {
                            lastRemoteError = "Failed to abort protocol run.";
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            retValue = false;
                        }
                    }
                    else
                    {
                        // Any state other than RUNNING is success, including EJECTED or ENGAGED.
                        retValue = true;
                    }
                }
                else
                {
                    lastRemoteError = "Not connected.";
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    retValue = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including ones rethrown from the worker, become
                // FailedToExecuteCommand with the exception's message.
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(ex.Message);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Pulls the shuttle in and checks that the chip presence matches shouldIfcPresentAtStart.
        /// On Velnoria the check happens before the move; on EP1 it happens after, and a mismatch
        /// ejects again. Any other instrument type retracts with no presence check.
        /// </summary>
        public bool RetractShuttle(bool shouldIfcPresentAtStart)
        {
            bool retValue = false;

            LastError = null;
            try
            {
                if (client != null && client.IsConnected)
                {
                    // On Velnoria the chip presence is checked before retracting; on EP1 it is
                    // checked only after retracting, and a mismatch there causes an eject, so the
                    // shuttle is never left retracted in the wrong state.
                    if (client.GetInstrumentType() == InstrumentType.Velnoria)
                    {
                        // Can block for up to about two minutes when the state requires a hardware
                        // presence check.
                        bool? isIfcPresent = IsIFCPresent();
                        if (!isIfcPresent.HasValue)
                        {
                            // A null presence result means the check failed or timed out; the
                            // thrown exception becomes FailedToExecuteCommand in the catch below.
                            throw new Exception("Failed in detecting IFC");
                        }

                        // true means a chip must be in the shuttle; false means it must be empty.
                        // A mismatch returns false before any movement.
                        if (shouldIfcPresentAtStart)
                        {
                            if (!isIfcPresent.Value)
                            {
                                lastRemoteError = "IFC not presents.";
                                lastRemoteErrorCode = RemoteInstrumentError.NoIFCorWrongOrientation;
                                Console.WriteLine(lastRemoteError);
                                return false;
                            }
                        }
                        else
                        {
                            if (isIfcPresent.Value)
                            {
                                lastRemoteError = "IFC presents.";
                                lastRemoteErrorCode = RemoteInstrumentError.IFCPresent;
                                Console.WriteLine(lastRemoteError);
                                return false;
                            }
                        }
                    }

                    // DoRetract sends LoadNoChip only from EJECTED and treats OPENING_HARDWARE or
                    // LOADED as already retracted.
                    retValue = DoRetract();
                    // The EJECTED-to-retracted move clears the chip settings inside DoRetract
                    // before this check runs.
                    if (retValue && client.GetInstrumentType() == InstrumentType.EP1)
                    {
                        // After a successful retract the state is OPENING_HARDWARE or LOADED.
                        // LOADED reports present without a hardware check, and OPENING_HARDWARE
                        // goes through CheckChip.
                        bool? isIfcPresent = IsIFCPresent();
                        if (!isIfcPresent.HasValue)
                        {
                            // When this throws, the shuttle has already retracted. The catch
                            // records "Failed in detecting IFC" and no eject is attempted.
                            throw new Exception("Failed in detecting IFC");
                        }

                        if (shouldIfcPresentAtStart)
                        {
                            if (!isIfcPresent.Value)
                            {
                                lastRemoteError = "IFC not presents.";
                                lastRemoteErrorCode = RemoteInstrumentError.NoIFCorWrongOrientation;
                                // preErr captures the message just set, so an eject failure is
                                // reported as "IFC not presents., <eject error>".
                                string preErr = LastRemoteError;
                                Console.WriteLine(lastRemoteError + ": eject the shuttle.");
                                // On eject success, the code stays NoIFCorWrongOrientation and the
                                // message stays "IFC not presents.". The method still returns
                                // false.
                                if (!SimpleEject())
                                {
                                    lastRemoteError = preErr + ", " + lastRemoteError;
                                }
                                Console.WriteLine(lastRemoteError);
                                return false;
                            }
                        }
                        else
                        {
                            if (isIfcPresent.Value)
                            {
                                lastRemoteError = "IFC presents.";
                                lastRemoteErrorCode = RemoteInstrumentError.IFCPresent;
                                // Same eject-and-report path as above, for a chip found when none
                                // was expected.
                                string preErr = LastRemoteError;
                                Console.WriteLine(lastRemoteError + ": eject the shuttle.");
                                if (!SimpleEject())
                                {
                                    lastRemoteError = preErr + ", " + lastRemoteError;
                                }
                                Console.WriteLine(lastRemoteError);
                                return false;

                            }
                        }
                    }
                }
                else
                {
                    lastRemoteError = "Not connected.";
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    return false;
                }
            }
            catch (Exception ex)
            {
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(ex.Message);
                retValue = false;
            }

            // On EP1, reaching here means the retract succeeded and the presence matched. On other
            // types it is just DoRetract's result.
            return retValue;
        }

        /// <summary>
        /// Moves the shuttle in from EJECTED with LoadNoChip and waits for OPENING_HARDWARE or
        /// LOADED. Those two states also count as done before any command is sent.
        /// </summary>
        private bool DoRetract()
        {
            bool retValue = false;

            LastError = null;
            try
            {
                if (client != null && client.IsConnected)
                {
                    RefreshStatus();
                    // OPENING_HARDWARE and LOADED are both treated as already retracted, so no
                    // command is sent.
                    if ((remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.OPENING_HARDWARE) ||
                         (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED))
                    {
                        retValue = true;
                    }
                    else
                    {
                        LastError = null;
                        // Any state other than EJECTED, OPENING_HARDWARE or LOADED, for example
                        // ENGAGED or RUNNING, fails without a command.
                        if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.EJECTED)
                        {
                            Thread threadProcess = new Thread(CatchWorkerError(
                            () =>
                            {
                                // Retracting with no chip clears the per-chip settings the same
                                // way an eject does.
                                this.barcode = string.Empty;
                                // With chipRunName and fileLocation empty, ReadPlate refuses to
                                // start until both are set again.
                                this.chipRunName = string.Empty;
                                this.fileLocation = string.Empty;
                                // Uses the property, which sets the same field as the direct write
                                // in SimpleEject.
                                this.SkipSystemWarmUp = false;
                                // LoadNoChip retracts the shuttle empty; the poll accepts either
                                // OPENING_HARDWARE or LOADED as done.
                                if (client.LoadNoChip() == ExecuteResult.OK)
                                {
                                    // Same four-minute limit as DoLoad: up to 241 one-second
                                    // passes.
                                    int count = 0;
                                    do
                                    {
                                        Thread.Sleep(ConstSleepDelay);
                                        count++;
                                        RefreshStatus();
                                        if ((remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.OPENING_HARDWARE) ||
                                             (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED))
                                        {
                                            retValue = true;
                                            return;
                                        }
                                        else if (LastError != null)
                                        {
                                            lastRemoteError = this.GetErrorDetails();
                                            lastRemoteErrorCode = this.GetErrorCode();
                                            Console.WriteLine(lastRemoteError);
                                            retValue = false;
                                            return;
                                        }
                                    } while (count <= ConstLoadMaxSleeps);

                                    // Reached after the pass limit without either accepted state
                                    // and without an error event.
                                    lastRemoteError = "DoRetract exceeded timeout.";
                                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                                    Console.WriteLine(lastRemoteError);
                                    retValue = false;
                                }
                                else
                                {
                                    // The state in this message is the one read before LoadNoChip,
                                    // normally EJECTED.
                                    lastRemoteError = string.Format("Failed DoRetract from '{0}'", remoteDeviceStatus);
                                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                                    Console.WriteLine(lastRemoteError);
                                    retValue = false;
                                }
                            }
                            )) { Name = Thread.CurrentThread.Name };

                            threadProcess.Start();
                            threadProcess.Join();
                            ThrowWorkerError();
                        }
                        else
                        {
                            // Example: "Failed DoRetract from 'ENGAGED'".
                            lastRemoteError = string.Format("Failed DoRetract from '{0}'", remoteDeviceStatus);
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            Console.WriteLine(lastRemoteError);
                            retValue = false;
                        }
                    }
                }
                else
                {
                    lastRemoteError = "Not connected.";
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    return false;
                }
            }
            catch (Exception ex)
            {
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(ex.Message);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Builds a one-line summary of the operation state, camera and lamp, and never throws.
        /// Example: "Operation: LOADED; Camera: READY; Lamp: LOCKED " followed by the lamp status
        /// text and, when flagged, "(WARNING: SERVICE REQUIRED)" with no space before it.
        /// </summary>
        public string GetInstrumentStatus()
        {
            // Default returned when disconnected, or when the status query itself fails.
            string statusText = "UNKNOWN";
            try
            {
                if (client != null && client.IsConnected)
                {
                    RefreshStatus();
                    // From here on statusText holds the state name, which matters to the catch
                    // below.
                    statusText = remoteDeviceStatus.ToString();

                    string output = "Operation: " + statusText;

                    string camera = "Camera: ";
                    // The camera reports only READY or NOT_READY; no detail is added.
                    if (!client.IsCameraReady())
                    {
                        camera += "NOT_READY";
                    }
                    else
                    {
                        camera += "READY";
                    }

                    string lamp = "Lamp: ";
                    // LED instruments always report the lamp as READY; lock, status and service
                    // warning apply only to lamp instruments.
                    if (client.HasLEDLight())
                    {
                        lamp += "READY";
                    }
                    else
                    {
                        // Read before the lock check, so "LOCKED " is prefixed to this text rather
                        // than replacing it.
                        string lampStatus = client.GetLampStatus();
                        if (client.IsLampLocked())
                            lamp += "LOCKED ";

                        lamp += lampStatus;
                        if (client.HasLampServiceWarnning())
                            lamp += "(WARNING: SERVICE REQUIRED)";
                    }


                    // Format: "Operation: <status>; Camera: <state>; Lamp: <state>".
                    return string.Format("{0}; {1}; {2}", output, camera, lamp);
                }
                else
                {
                    // Unlike a plain query, this records a not-connected error that
                    // LastRemoteError will show afterwards.
                    lastRemoteError = "Not connected.";
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    // Returns "UNKNOWN" when there is no connection or a query fails.
                    return statusText;
                }
            }
            catch (Exception ex)
            {
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(ex.Message);
                // If the failure comes after the status was read, statusText already holds the
                // state name, so that bare name is returned instead of "UNKNOWN".
                return statusText;
            }
        }

        /// <summary>
        /// Restores the error state to NoError, but does not clear LastStatus or the instrument's
        /// own error.
        /// </summary>
        public void ResetError()
        {
            // Goes through the locked property, so a concurrent event is ordered before or after
            // this clear, never interleaved with it.
            LastError = null;
            lastRemoteError = null;
            lastRemoteErrorCode = RemoteInstrumentError.NoError;
        }

        /// <summary>
        /// Needs a non-null client. Every caller reaches it only after a null or connection check,
        /// or after Connect has created the client. Enum.Parse is case-sensitive, so the reported
        /// name must match the enum member exactly.
        /// </summary>
        void RefreshStatus()
        {
            // Enum.Parse throws if the server reports a status name that is not in VelnoRiaStatus.
            // Callers run it inside try blocks or worker threads.
            remoteDeviceStatus = (PelmemexClient.VelnoRiaStatus)Enum.Parse(typeof(PelmemexClient.VelnoRiaStatus), client.GetStatus());
        }

        /// <summary>
        /// An exception left unhandled on a Thread would end the whole process, so each worker body
        /// runs inside this wrapper and only stores its exception.
        /// </summary>
        private ThreadStart CatchWorkerError(ThreadStart body)
        {
            return () =>
            {
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    // Only one slot exists, so if two workers failed before ThrowWorkerError ran,
                    // only the last exception would be kept.
                    workerError = ex;
                }
            };
        }

        private void ThrowWorkerError()
        {
            // Taking the value and clearing the slot before throwing means the next operation
            // starts with an empty slot even though this one throws.
            Exception ex = workerError;
            workerError = null;
            if (ex != null)
                ExceptionDispatchInfo.Capture(ex).Throw();
        }

        /// <summary>
        /// Returns true or false when presence is known, and null when it could not be determined,
        /// with the reason in lastRemoteError. LOADED, RUNNING and ENGAGED answer true without a
        /// hardware check; other states run CheckChip and poll for its answer.
        /// </summary>
        private bool? IsIFCPresent()
        {
            bool? retValue = null;

            try
            {
                // Cleared for consistency with other operations. The presence poll below does not
                // read LastError.
                LastError = null;
                Thread threadProcess = new Thread(CatchWorkerError(
                    () =>
                    {
                        RefreshStatus();
                        // In these states a chip is seated, so presence is reported as true
                        // without running a hardware check.
                        if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED ||
                            remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.RUNNING ||
                            remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.ENGAGED)
                        {
                            retValue = true;
                        }
                        else
                        {
                            // The cached presence flag is cleared first, so GetChipPresenceStatus
                            // stays null until the new CheckChip result arrives; without the reset
                            // an old answer could be read.
                            client.ResetChipPresentStatus();
                            // A non-OK reply, for example because the instrument cannot check in
                            // its current state, leaves the result null.
                            if (client.CheckChip() == ExecuteResult.OK)
                            {
                                int count = 0;
                                // Trace: up to 121 one-second passes. The first non-null reading
                                // ends the loop, whether it says true or false.
                                do
                                {
                                    Thread.Sleep(ConstSleepDelay);
                                    count++;
                                    bool? ret = client.GetChipPresenceStatus();
                                    if (ret != null)
                                    {
                                        retValue = ret;
                                        break;
                                    }
                                } while (count <= ConstPrepareInputMaxSleeps);

                                // Still null after the loop means the instrument never answered
                                // the check within about two minutes.
                                if (retValue == null)
                                {
                                    lastRemoteError = "Check IFC presence exceeded timeout.";
                                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                                    Console.WriteLine(lastRemoteError);
                                }
                            }
                            else
                            {
                                lastRemoteError = string.Format("IFC presence is not allow to check in state of '{0}'", remoteDeviceStatus);
                                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                                Console.WriteLine(lastRemoteError);
                                // Returning here leaves the result null, which callers read as
                                // "could not detect".
                                return;
                            }
                        }
                    }
                    )) { Name = Thread.CurrentThread.Name };
                threadProcess.Start();
                threadProcess.Join();
                ThrowWorkerError();
            }
            catch (Exception ex)
            {
                // An exception also returns null, so callers cannot tell a timeout from a failure
                // except by lastRemoteError.
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
            }

            return retValue;
        }

        /// <summary>
        /// Ejects in two steps: from ENGAGED it first calls Eject and waits for LOADED, then in
        /// every non-failed case it calls Eject again and waits for EJECTED. It returns true only
        /// on EJECTED. On success it leaves lastRemoteError and lastRemoteErrorCode untouched, so a
        /// reason recorded by the caller survives.
        /// </summary>
        private bool SimpleEject()
        {
            bool retValue = false;
            try
            {
                LastError = null;
                Thread threadProcess = new Thread(CatchWorkerError(
                () =>
                {
                    // Clearing the run settings here means the next load starts without the
                    // previous barcode, template or folder, so ReadPlate will refuse to run until
                    // ChipRunName and FileLocation are set again.
                    barcode = string.Empty;
                    chipRunName = string.Empty;
                    fileLocation = string.Empty;
                    this.skipSystemWarmUp = false;

                    // Read once here to choose between the disengage step and going straight to
                    // the final eject.
                    RefreshStatus();
                    // Only ENGAGED needs the first Eject to come back to LOADED before the shuttle
                    // can move out.
                    if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.ENGAGED)
                    {
                        if (client.Eject() == ExecuteResult.OK)
                        {
                            int count = 0;
                            // Polls until LOADED before the second Eject call; the status is not
                            // refreshed before the first check, so the loop always sleeps at least
                            // once after the first Eject. At most 120 one-second polls, about 2
                            // minutes.
                            while (remoteDeviceStatus != PelmemexClient.VelnoRiaStatus.LOADED && count < ConstDisengageMaxSleeps)
                            {
                                Thread.Sleep(ConstSleepDelay);
                                count++;
                                RefreshStatus();
                                // An error event stops the disengage poll early. The status check
                                // below then still sees a non-LOADED state and overwrites
                                // lastRemoteError with the timeout text, so the mapped error code
                                // survives but its details do not.
                                if (LastError != null)
                                {
                                    lastRemoteError = this.GetErrorDetails();
                                    lastRemoteErrorCode = this.GetErrorCode();
                                    Console.WriteLine(lastRemoteError);
                                    retValue = false;
                                    break;
                                }
                            }

                            // This result decides whether the second Eject is sent; any state but
                            // LOADED stops here.
                            if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.LOADED)
                            {
                                retValue = true;
                            }
                            else
                            {
                                // Also reached when an error event broke the loop, which replaces
                                // the mapped message with this timeout text.
                                lastRemoteError = string.Format("SimpeEject: disengage thermal time out");
                                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                                Console.WriteLine(lastRemoteError);
                                retValue = false;
                            }
                        }
                        else
                        {
                            // The state shown is the one read before Eject, which is ENGAGED on
                            // this path.
                            lastRemoteError = string.Format(" SimpeEject failed to eject from '{0}'", remoteDeviceStatus);
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            Console.WriteLine(lastRemoteError);
                            retValue = false;
                        }
                    }
                    else
                    {
                        // Any state other than ENGAGED skips the disengage step, RUNNING and
                        // EJECTED included; DoEject is the caller that keeps RUNNING away from
                        // this method.
                        retValue = true;
                    }

                    // Reached with retValue true either because the chip was already not ENGAGED
                    // or because the disengage step ended in LOADED. The second Eject then moves
                    // the shuttle out, and success requires EJECTED.
                    if (retValue)
                    {
                        if (client.Eject() == ExecuteResult.OK)
                        {
                            // Up to 121 one-second passes waiting for EJECTED; the loop ends early
                            // on an error event.
                            int count = 0;
                            do
                            {
                                Thread.Sleep(ConstSleepDelay);
                                count++;
                                RefreshStatus();
                                if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.EJECTED)
                                {
                                    retValue = true;
                                    return;
                                }
                                else if (LastError != null)
                                {
                                    lastRemoteError = this.GetErrorDetails();
                                    lastRemoteErrorCode = this.GetErrorCode();
                                    Console.WriteLine(lastRemoteError);
                                    retValue = false;
                                    return;
                                }
                            } while (count <= ConstPrepareOutputMaxSleeps);

                            // Reached after about two minutes without EJECTED and without an error
                            // event.
                            lastRemoteError = "SimpleEject exceeded timeout.";
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            Console.WriteLine(lastRemoteError);
                            retValue = false;
                        }
                        else
                        {
                            // The state shown is the last one refreshed: LOADED after a disengage,
                            // or the state read at the start otherwise.
                            lastRemoteError = string.Format(" SimpeEject failed to eject from '{0}'", remoteDeviceStatus);
                            lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                            Console.WriteLine(lastRemoteError);
                            retValue = false;
                        }
                    }
                }
                )) { Name = Thread.CurrentThread.Name };
                threadProcess.Start();
                threadProcess.Join();
                ThrowWorkerError();
            }
            catch (Exception ex)
            {
                // Covers exceptions rethrown from the worker, such as a status name that does not
                // parse during either poll.
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Chooses between doing nothing (already EJECTED), refusing (RUNNING) and the full
        /// SimpleEject for every other state.
        /// </summary>
        private bool DoEject()
        {
            bool retValue = false;

            try
            {
                LastError = null;
                // If this refresh throws, no eject is attempted and the catch records
                // FailedToExecuteCommand.
                RefreshStatus();
                // Already ejected counts as success; a running chip is never ejected, and every
                // other state goes through SimpleEject, which disengages first when needed.
                if (remoteDeviceStatus == PelmemexClient.VelnoRiaStatus.EJECTED)
                {
                    retValue = true;
                }
                else if (remoteDeviceStatus != PelmemexClient.VelnoRiaStatus.RUNNING)
                {
                    // SimpleEject clears the barcode, run template, folder and warm-up flag before
                    // it moves anything.
                    retValue = SimpleEject();
                }
                else
                {
                    // Example: "Failed to eject from 'RUNNING'". A running protocol has to be
                    // stopped with AbortRun first.
                    lastRemoteError = string.Format("Failed to eject from '{0}'", remoteDeviceStatus);
                    lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                    Console.WriteLine(lastRemoteError);
                    retValue = false;
                }
            }
            catch (Exception ex)
            {
                lastRemoteError = ex.Message;
                lastRemoteErrorCode = RemoteInstrumentError.FailedToExecuteCommand;
                Console.WriteLine(lastRemoteError);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Maps the last ERROR event name to a RemoteInstrumentError. Null or empty gives NoError,
        /// and any unlisted name gives Others. Load and engage recovery depends on these mappings.
        /// </summary>
        RemoteInstrumentError GetErrorCode()
        {
            // Stays NoError when no ERROR event has been captured since the last clear.
            RemoteInstrumentError error = RemoteInstrumentError.NoError;
            // Read once through the lock into a local, so an event arriving during the switch
            // cannot change the value being mapped.
            string lastError = this.LastError;

            if (!string.IsNullOrEmpty(lastError))
            {
                // Every mapped error is echoed to the console, even when the caller also prints
                // the details.
                Console.WriteLine("GetErrorCode: error = " + lastError);
                switch (lastError)
                {
                    // The same event also raises OnMajorError from the event handler.
                    case "MAJOR_ERROR":
                        error = RemoteInstrumentError.ShutdownError;
                        break;

                    // Both barcode codes lead LoadIFC to eject after a failed load.
                    case "BARCODE_SCAN_FAILED":
                        error = RemoteInstrumentError.ReadBarcodeFailed;
                        break;

                    case "BARCODE_INVALID":
                        error = RemoteInstrumentError.UnknownBarcode;
                        break;

                    // Not one of the codes LoadIFC ejects on, so the shuttle is left in place
                    // after this load failure.
                    case "INVALID_LOAD_PARAMETERS":
                        error = RemoteInstrumentError.InvalidLoadParameter;
                        break;

                    // A missing chip and a wrong orientation are reported with the same code.
                    case "NO_CHIP":
                    case "INCORRECT_ORIENTATION":
                        // LoadIFC ejects on this code only when the instrument type is EP1.
                        error = RemoteInstrumentError.NoIFCorWrongOrientation;
                        break;

                    case "CHIP_TAPE_DETECTED":
                        // This code and InsufficientVacuum are the only engage failures for which
                        // LoadIFC waits for LOADED and then ejects.
                        error = RemoteInstrumentError.ChipHasTape;
                        break;

                    case "CHIP_VACUUM_BAD":
                        error = RemoteInstrumentError.InsufficientVacuum;
                        break;

                    case "AUTO_FOCUS_FAILED":
                        error = RemoteInstrumentError.AutoFocusFailed;
                        break;

                    case "AUTO_EXPOSURE_FAILED":
                        error = RemoteInstrumentError.AutoExposureFailed;
                        break;

                    case "CAPTURE_TIME_FAILED":
                        error = RemoteInstrumentError.CaptureTimeFailed;
                        break;

                    case "PROTOCOL_INVALID":
                        error = RemoteInstrumentError.InvalidMethod;
                        break;

                    // Any event name not listed, including RUN_SAVE_ERROR and COPY_FAILED, becomes
                    // Others.
                    default:
                        error = RemoteInstrumentError.Others;
                        break;
                }
            }

            return error;
        }

        /// <summary>
        /// Builds the message stored in lastRemoteError when a poll ends on an error event. It
        /// needs a non-null client and calls it for the instrument's error text.
        /// </summary>
        private string GetErrorDetails()
        {
            // Read through the locked property, so the name matches what the poll just saw unless
            // a newer event arrived in between.
            string lastError = this.LastError;
            if (string.IsNullOrEmpty(lastError))
                return null;

            // Combines the event name with the instrument's own text, for example "NO_CHIP:
            // <client text>". Returns null when there is no event, so timeout branches set their
            // own messages.
            return lastError + ": " +client.GetLastError();
        }
    }
}
