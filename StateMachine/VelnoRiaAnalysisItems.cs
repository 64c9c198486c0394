/*
 * Serializable records that name the blocks, samples and assays of a chip image. The *Data classes
 * pair an Index with the CBoxData values for that item.
 */
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace StateMachine
{
    [System.Serializable]
    public class BlockItem
    {
        /// <summary>
        /// The block's own number. SampleIndex and ReagentIndex below are separate indexes for its
        /// sample and reagent.
        /// </summary>
        public int Index;
        public string Name;
        public string SampleName;
        public string[] AssayNames;
        public int XStart;
        public int YStart;
        public int XStop;
        public int YStop;
        public int SampleIndex;
        public int ReagentIndex;

        public override string ToString()
        {
            // Lists and combo boxes show this as the item text.
            return Name;
        }

        /// <summary>
        /// Returns Name when the sample is unnamed, the sample name when this dye has no assay
        /// name, otherwise the panel label for the dye.
        /// </summary>
        public string GetName(int dyeIndex)
        {
            // Example: with SampleName "S1" and AssayNames {"A", null}, dye 0 gives "[Panel] S1 /
            // A". Dye 1 and any out-of-range dye give "S1".
            if (SampleName == null)
                return Name;
            if (AssayNames == null || dyeIndex < 0 || dyeIndex >= AssayNames.Length || AssayNames[dyeIndex] == null)
                return SampleName;
            return "[Panel] " + SampleName + " / " + AssayNames[dyeIndex];
        }
    }

    [System.Serializable]
    public class SampleItem
    {
        public string Name;
        public int Index;
        public System.Drawing.Point[] ImageLocations;

        public override string ToString()
        {
            return "[Sample] " + Name;
        }
    }

    [System.Serializable]
    public class AssayItem
    {
        public string Name;
        public int Index;
        public System.Drawing.Point[] ImageLocations;

        public override string ToString()
        {
            return "[Assay] " + Name;
        }
    }

    [System.Serializable]
    public class BlockData
    {
        public int Index;
        /// <summary>
        /// A two-dimensional array of values, unlike the one-dimensional arrays in SampleData and
        /// AssayData.
        /// </summary>
        public CBoxData[,] Data;
    }

    [System.Serializable]
    public class SampleData
    {
        public int Index;
        public CBoxData[] Data;
    }

    [System.Serializable]
    public class AssayData
    {
        public int Index;
        public CBoxData[] Data;
    }
}
