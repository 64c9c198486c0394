/*
 * Dialog that tells the user the instrument is not ready to start a chip run and offers to skip
 * the wait. SetText and SetStatus each overwrite the single message label. SetStatus lists only
 * the conditions that failed. The ignore button asks the server to skip the wait but does not
 * close the dialog itself.
 */
using System;
using System.Windows.Forms;
using System.Text;
using StateMachine;

namespace VelnoRiaDataCollection
{
  public partial class SystemNotReadyForm : Form
  {
    private GUIExecutor gui;

    public SystemNotReadyForm(GUIExecutor gui)
    {
      this.gui = gui;
      InitializeComponent();
    }

    public void SetText(decimal cameraTemp)
    {
      // Wrapping the number as a Celsius UnitValue lets string.Format render it through that type,
      // with its unit.
      StateMachine.UnitValue cameraTemperatureSetpoint = new StateMachine.UnitValue(SIUnits.Celsius, cameraTemp);
      label1.Text = string.Format("The system is not ready. The camera temperature needs to be less than {0} and the lamp needs to be fully warmed-up to ensure reliable data.\n" +
        "You have 2 choices:\n" +
        " - Ignore and skip waiting for the system to be ready (Not recommended)\n - Just let the system becomes ready and the chip run will start automatically", cameraTemperatureSetpoint);
    }

    private void buttonIgnore_Click(object sender, EventArgs e)
    {
      // The command is sent with a null argument; any closing of this form is left to other code.
      this.gui.VelnoRiaServer.Execute("SKIP_WAIT_FOR_SYSTEM_READY", null);
    }

    public void SetStatus(SystemReadyStatus status)
    {
      StateMachine.UnitValue cameraTemperatureMax = new StateMachine.UnitValue(SIUnits.Celsius, status.MaxCameraTemperature);
      StateMachine.UnitValue cameraTemperatureMin = new StateMachine.UnitValue(SIUnits.Celsius, status.MinCameraTemperature);

      StringBuilder sb = new StringBuilder();
      sb.AppendLine("The instrument is not ready:");
      // Each failed check adds one line. For example, a warm lamp with an out-of-range camera
      // produces only the camera line.
      if (!status.IsLampReady)
      {
        sb.AppendLine("  - The lamp is not fully warmed-up");
      }
      if (!status.IsCameraReady)
      {
        sb.AppendFormat("  - The camera temperature needs to be between {0} and {1}", cameraTemperatureMax, cameraTemperatureMin);
        sb.AppendLine();
      }
      sb.AppendLine();

      sb.Append(
        "\nYou can:\n" +
        "  - Wait until the instrument is ready and the chip run will start automatically, or\n" +
        "  - Start the chip run now by clicking button below (Not recommended).");

      label1.Text = sb.ToString();
    }

  }
}
