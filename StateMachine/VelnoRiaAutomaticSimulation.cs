/*
 * Stands in for the instrument without hardware: most overrides run the base step, some preset
 * chip state or block for a fixed time, then queue the completion event a device would report,
 * which moves the state machine on. Capture adds empty images to the chip-run singleton.
 * SaveChipRun can start a post-processing program. MoveChipRunFromCache moves cached results to
 * their final folder and reports the outcome as an event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;
using Microsoft.VisualBasic.FileIO;

namespace StateMachine
{
  public class VelnoRiaAutomaticSimulation : VelnoRiaSimulation
  {
    public override void BootInit()
    {
      base.BootInit();
      this.AppendEvent(this.Events[VelnoRiaEventNames.BootInitDone]);
    }

    public override void VerifyPower()
    {
      base.VerifyPower();
      this.AppendEvent(this.Events[VelnoRiaEventNames.PowerPresent]);
    }

    public override void Boot()
    {
      base.Boot();
      this.AppendEvent(this.Events[VelnoRiaEventNames.BootDone]);
    }

    public override void Shutdown()
    {
      base.Shutdown();
      // Blocks the calling thread for two seconds before the completion event is queued, so the
      // step takes time like a real shutdown.
      Thread.Sleep(2000);
      this.AppendEvent(this.Events[VelnoRiaEventNames.ShutdownDone]);
    }

    public override void ShutdownError()
    {
      base.ShutdownError();
      Thread.Sleep(2000);
      this.AppendEvent(this.Events[VelnoRiaEventNames.ShutdownDone]);
    }

    public override void Eject()
    {
      base.Eject();
      this.AppendEvent(this.Events[VelnoRiaEventNames.EjectDone]);
    }

    public override void Retract()
    {
      base.Retract();
      Thread.Sleep(2000);
      // Retract finishes with RunLoadingDone, so the state machine goes on as if run loading had
      // ended.
      this.AppendEvent(this.Events[VelnoRiaEventNames.RunLoadingDone]);
    }

    public override void DetectChip()
    {
      // Marks a chip as present before the base step runs and before DetectedChip is queued.
      this.chipInside = true;
      base.DetectChip();
      this.AppendEvent(this.Events[VelnoRiaEventNames.DetectedChip]);
    }

    public override void CheckChip()
    {
      this.chipInside = true;
      base.CheckChip();
      this.AppendEvent(this.Events[VelnoRiaEventNames.DetectedChip]);
    }

    public override void LoadChipToBarcode()
    {
      // Presets a good scan, good vacuum, a chip inside and a fixed barcode before the base step,
      // so later steps see these values.
      this.WillScanGood = true;
      this.willVacuumGood = true;
      this.chipInside = true;
      this.ChipBarcode = "1130107033";
      base.LoadChipToBarcode();
      this.AppendEvent(this.Events[VelnoRiaEventNames.BarcodeLoadingDone]);
    }

    public override void LoadChipToRun()
    {
      base.LoadChipToRun();
      this.AppendEvent(this.Events[VelnoRiaEventNames.RunLoadingDone]);
    }

    public override void EngageThermocyler()
    {
      base.EngageThermocyler();
      this.AppendEvent(this.Events[VelnoRiaEventNames.ThermocylerEngaged]);
    }

    public override void DisengageThermocyler()
    {
      base.DisengageThermocyler();
      Thread.Sleep(5000);
      this.AppendEvent(this.Events[VelnoRiaEventNames.ThermocylerDisengaged]);
    }

    public override void CalibrateCapture()
    {
      base.CalibrateCapture();
      this.AppendEvent(this.Events[VelnoRiaEventNames.ProtocolCalibrated]);
    }

    public override void Capture(CaptureInstruction instruction)
    {
      base.Capture(instruction);
      // Adds one empty image per requested image, tagged with the PCR cycle and dye; for example,
      // three images at cycle 12 add three images with DataIndex 12.
      foreach (CaptureImageItem image in instruction.Images)
      {
        BMImage img = new BMImage();
        img.DataIndex = instruction.PCRCycle;
        img.DyeUsed = image.Dye;
        ChipRunControl.GetSingleton().Insert(img);
      }
      this.AppendEvent(this.Events[VelnoRiaEventNames.CaptureDone]);
    }

    public override void SaveChipRun(bool saveRecovery)
    {
      base.SaveChipRun(saveRecovery);
      Thread.Sleep(1000);
      // Post-processing runs only when an executable is configured.
      if (!string.IsNullOrEmpty(this.chipRunInformation.PostProcessingExecutable))
      {
        try
        {
          // A null barcode becomes empty, and quotes are removed so the barcode stays inside its
          // quoted argument.
          string barcode = (this.ChipBarcode ?? string.Empty).Replace("\"", string.Empty);
          // The arguments are the quoted barcode, the quoted cache or parsed path chosen by
          // UseCache, then the extra argument unquoted, e.g. ` "1130107033" "path" arg`.
          Process.Start(new ProcessStartInfo(this.chipRunInformation.PostProcessingExecutable, string.Format(" \"{0}\" \"{1}\" {2}", barcode, this.chipRunInformation.UseCache ? this.chipRunInformation.CachePath : this.chipRunInformation.ParsedPath, this.chipRunInformation.PostProcessingArgument))
          {
            UseShellExecute = false
          });
        }
        catch (Exception ex)
        {
          // A failed launch is only logged, and ProtocolSaveDone is still queued.
          Logger.Log.AppendError("Unable to run post-process", this.chipRunInformation.PostProcessingExecutable, this.chipRunInformation.PostProcessingArgument, ex.ToString());
        }
      }
      this.AppendEvent(this.Events[VelnoRiaEventNames.ProtocolSaveDone]);
    }

    public override void SaveAbortedChipRun()
    {
      base.SaveAbortedChipRun();
      Thread.Sleep(1000);
      this.AppendEvent(this.Events[VelnoRiaEventNames.ProtocolSaveDone]);
    }

    public override void MoveChipRunFromCache()
    {
      try
      {
        // Overwrites existing files at the destination. The cache is deleted only after the copy
        // finishes without error.
        FileSystem.CopyDirectory(this.chipRunInformation.CachePath, this.chipRunInformation.ParsedPath, true);
        Directory.Delete(this.chipRunInformation.CachePath, true);
      }
      catch (Exception ex)
      {
        // Any failure, including a failed delete after a good copy, records lastError, queues
        // CopyFailed and returns before the success log.
        this.lastError = "Error moving chip run from cache to final destination: " + ex.Message;
        this.AppendEvent(this.Events[VelnoRiaEventNames.CopyFailed]);
        return;
      }
      Logger.Log.Append("Chip run successfully moved");
      this.AppendEvent(this.Events[VelnoRiaEventNames.CopySuccess]);
    }
  }
}
