using System;
using System.Collections.Generic;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;

namespace StateMachine
{
    /// <summary>
    /// This is a public interface state machines can use to control the velnoria (proxy) from an external
    /// process.  All VelnoRia hardware eventually should be accessed through this interface rather than
    /// directly via the routines.
    /// </summary>
    public interface IVelnoRia
    {
        //Critical Parameters

        /// <summary>
        /// The chip run object containing the current protocol and signal data for execution
        /// </summary>
        ChipRun CurrentChipRun { get; }

        /// <summary>
        /// The last error encountered
        /// </summary>
        string LastError { get; }

        /// <summary>
        /// The latest temperature of thermocycler, use only during protocol, otherwise use thermcoycler routines for read
        /// </summary>
        decimal? CurrentTemperature { get; }

        /// <summary>
        /// The instruction currently executing; its location is what the status handler reports.
        /// </summary>
        VelnoRiaInstruction CurrentInstruction { get; }

        //Overrides to conditons
        /// <summary>
        /// Bypasses checking if a chip is present to allow a manual override
        /// </summary>
        bool? IsChipPresent { get; set; }

        //Overrides to properties
        /// <summary>
        /// Bypasses the barcode used to verify chip placement
        /// </summary>
        string ScanBarcode { get; set; }

        /// <summary>
        /// The barcode expected on the chip, compared against the scanned barcode.
        /// </summary>
        string ChipBarcode { get; set; }

        /// <summary>
        /// Controls whether the scanned barcode must equal ChipBarcode during validation.
        /// </summary>
        bool BarcodeMustMatch { get; set; }

        /// <summary>
        /// The chip operations follow the run order: eject, retract, detect, load to the barcode
        /// position, scan, validate, load to run, engage.
        /// </summary>
        void Boot();
        void BootInit();
        void VerifyPower();
        void Shutdown();
        void ShutdownError();
        void Eject();
        void Retract();
        void DetectChip();
        void CheckChip();
        void LoadChipToBarcode();
        void ScanChip();
        void ValidateBarcode();
        void LoadChipToRun();
        void EngageThermocyler();
        void DisengageThermocyler();
        void ValidateProtocol();

        /// <summary>
        /// The returned bool reports whether the new run was created.
        /// </summary>
        bool CreateNewRun(string projectPath);
        void CreateRunFromTemplate(string templatePath);
        void CreateRunFromRecovery();
        void StartRecoveryRun();

        void LoadProtocol(ProtocolInformation protocol);

        void LoadCalibration(CalibrationInformation calibration);
        void LoadProtocolTemplate(ProtocolInformation information);
        void ParseProtocol();
        void LoadNextInstruction();
        /// <summary>
        /// Temperature is passed as a decimal; the interface itself does not fix its unit.
        /// </summary>
        void SetTemperature(decimal temp);
        void SetRampRate(int rate);
        void ReadTemperature();
        void ReadTemperatureWait();
        void Capture(CaptureInstruction instruction);
        void CalibrateCapture();
        void Monitor();
        /// <summary>
        /// A true argument also saves recovery data, which CreateRunFromRecovery and
        /// StartRecoveryRun then use.
        /// </summary>
        void SaveChipRun(bool saveRecovery);

        //Monitor Group

        /// <summary>
        /// Dictionary of values accessed through the monitor state machine
        /// </summary>
        Dictionary<string, MonitorInputValue> MonitoredValues { get; }

        // Called whenever monitor of hardware occurs
        event EventHandler MonitorUpdated;
    }
  
}
