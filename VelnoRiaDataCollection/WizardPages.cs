using System.Collections.Generic;

namespace VelnoRiaDataCollection
{
    /// <summary>The wizard pages the main window shows; None hides them all.</summary>
    public enum WizardPages { None, NewRun, Project, Application, Protocol, ChipRun, Finish, ResumeRun }

    /// <summary>Names of the events the GUI's own controls queue into GUIExecutor.</summary>
    public static class GUIEventNames
    {
        public static readonly string NextStep = "NEXT_STEP";
        public static readonly string PreviousStep = "PREVIOUS_STEP";
        public static readonly string NewRun = "NEW_RUN";
        public static readonly string ResumeRun = "RESUME_RUN";
        public static readonly string Exit = "EXIT";
        public static readonly string SlaveOn = "SLAVE_ON";
        public static readonly string SlaveOff = "SLAVE_OFF";
        public static readonly string MessageAck = "MESSAGE_ACK";
        public static readonly string MessageIgnore = "MESSAGE_IGNORE";
        public static readonly string MessageCloseAck = "MESSAGE_CLOSE_ACK";
    }

    /// <summary>A page the main window refreshes: ShowPage when it is switched to, UpdatePage after each GUI step.</summary>
    public interface IPageUpdate
    {
        void UpdatePage();
        void ShowPage();
    }

    /// <summary>A page checked by the main window's Next button: errors stop the step, warnings ask first.</summary>
    public interface IPageValidation
    {
        void ValidatePage(List<string> errors, List<string> warnings);
    }
}
