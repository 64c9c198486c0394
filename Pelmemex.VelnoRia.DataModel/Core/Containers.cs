using System;
using System.Collections.Generic;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>Where the samples or reagents of a chip were loaded from.</summary>
    public enum eContainerType
    {
        eChipContainer,
        ePlateContainer,
    }

    /// <summary>A sample loaded in a sample inlet.</summary>
    [Serializable]
    public partial class Sample
    {
        public string Name = "";
        public Dye PassiveReferenceDye;
    }

    /// <summary>One reagent of a reagent mix and the probe it carries.</summary>
    [Serializable]
    public partial class Reagent
    {
        public string Name = "";
        public ProbeType ProbeType;
        public string ProbeTypeName = "";

        public string GetProbeTypeName()
        {
            return ProbeType != null ? ProbeType.Name : ProbeTypeName;
        }
    }

    /// <summary>The reagents loaded in one reagent inlet.</summary>
    [Serializable]
    public partial class ReagentMix
    {
        public string Name = "";
        public Reagent[] ReagentArray = new Reagent[0];

        public Reagent GetReagent(int index)
        {
            return ReagentArray[index];
        }

        /// <summary>The reagent of the mix that carries the named probe; null when none does.</summary>
        public Reagent GetReagent(string probeTypeName)
        {
            return Array.Find(ReagentArray, reagent => reagent != null && reagent.GetProbeTypeName() == probeTypeName);
        }
    }

    /// <summary>The samples of a chip run, by inlet (index 0 is inlet 1).</summary>
    [Serializable]
    public class SampleContainer
    {
        public eContainerType ContainerType;
        public List<Sample> Samples = new List<Sample>();
    }

    /// <summary>The reagent mixes of a chip run, by inlet (index 0 is inlet 1).</summary>
    [Serializable]
    public class ReagentContainer
    {
        public eContainerType ContainerType;
        public List<ReagentMix> ReagentMixes = new List<ReagentMix>();
    }
}
