/*
 * Holds serializable data classes that describe chips, applications and system readiness, plus an
 * HTTP status handler that reads an executor's live state. The handler keeps one dictionary with
 * four fixed keys, created in its constructor. Each call to GetStatus overwrites those values from
 * the executor's status and its environment's progress, activity and current instruction.
 */
using System;
using System.Collections.Generic;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using Logger;

namespace StateMachine
{
    /// <summary>
    /// Used when discovering a VelnoRia for the first time
    /// </summary>
    [Serializable]
    public class ChipDefinitionItem : MarshalByRefObject
    {
        private string id;
        public string ID { get { return id; } set { id = value; } }

        private string type;
        public string Type { get { return type; } set { type = value; } }

        /// <summary>
        /// Returning null gives this object no remoting lease, so a remoted instance is not
        /// collected by lease expiry while its application domain is alive.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// Used when discovering a VelnoRia for the first time.  Some applications require double dyes, while others only require single dyes or can use either
    /// </summary>
    [Serializable]
    public class VelnoRiaApplicationItem
    {
        private string name;
        public string Name { get { return name; } set { name = value; } }

        private int minimumNumberOfProbes;
        public int MinimumNumberOfProbes { get { return minimumNumberOfProbes; } set { minimumNumberOfProbes = value; } }

        private int maximumNumberOfProbes;
        public int MaximumNumberOfProbes { get { return maximumNumberOfProbes; } set { maximumNumberOfProbes = value; } }

        private VelnoRiaApplications applicationType;
        public VelnoRiaApplications ApplicationType { get { return applicationType; } set { applicationType = value; } }

        private bool requireRealTimePCR;
        public bool RequireRealTimePCR { get { return requireRealTimePCR; } set { requireRealTimePCR = value; } }

        /// <summary>
        /// Anything that displays the item through ToString, such as a list control, shows only its
        /// name.
        /// </summary>
        public override string ToString()
        {
            return name;

        }
    }

    [Serializable]
    public class SystemReadyStatus
    {
        private bool isLampReady;
        public bool IsLampReady { get { return isLampReady; } set { isLampReady = value; } }

        private bool isCameraReady;
        public bool IsCameraReady { get { return isCameraReady; } set { isCameraReady = value; } }


        private decimal maxCameraTemperature;
        public decimal MaxCameraTemperature { get { return maxCameraTemperature; } set { maxCameraTemperature = value; } }

        private decimal minCameraTemperature;
        public decimal MinCameraTemperature { get { return minCameraTemperature; } set { minCameraTemperature = value; } }

    }

    /// <summary>
    /// Serves the current run status under the "velnoriastatus" name through the automation HTTP
    /// handler base.
    /// </summary>
    class VelnoRiaStatusHttpHandler : Automation.AutomationStatusHttpHandler
    {
        private VelnoRiaExecutor executor;

        /// <summary>
        /// The four keys are added once in the constructor, so GetStatus can assign by indexer and
        /// never adds or removes keys.
        /// </summary>
        private Dictionary<string, string> status = new Dictionary<string, string>();

        public VelnoRiaStatusHttpHandler(VelnoRiaExecutor executor) : base("velnoriastatus")
        {
            this.executor = executor;

            // "OFF" is shown only until the first GetStatus call replaces it with the executor's
            // status text.
            status.Add("State", "OFF");
            status.Add("Progress", "");
            status.Add("Activity", "");
            status.Add("Location", "");
        }

        public override Dictionary<string, string> GetStatus()
        {
            status["State"] = executor.VelnoRiaStatus.ToString();
            
            // A missing progress value is reported as an empty string rather than being left stale
            // from an earlier call.
            if (executor.VelnoRiaEnvironment.CurrentProgress != null)
            {
                status["Progress"] = executor.VelnoRiaEnvironment.CurrentProgress.Value.ToString();
            }
            else
            {
                status["Progress"] = "";
            }


            status["Activity"] = executor.VelnoRiaEnvironment.CurrentActivity;

            if (executor.VelnoRiaEnvironment.CurrentInstruction != null)
            {
                ProtocolLocation location = executor.VelnoRiaEnvironment.CurrentInstruction.Location;
                // The location parts are zero-based in the instruction and are shown one-based.
                // For example, repeat 0, segment 2 and slice 4 are reported as "1:3:5".
                status["Location"] = String.Format("{0}:{1}:{2}", location.OriginalProtocolRepeat + 1,
                    location.OriginalProtocolSegmentIndex + 1, location.OriginalProtocolSliceIndex + 1);
            }
            else
            {
                status["Location"] = "";
            }

            // The same dictionary instance is returned on every call, so a caller holding it will
            // see its values change on the next call.
            return status;
        }
    }


}
