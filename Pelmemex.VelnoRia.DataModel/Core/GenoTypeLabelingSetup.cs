using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// How genotyping results are labelled: the symbol and probe type of each allele, the plot axis
    /// each allele is drawn on, and the colour of each call. Stored as a plain XML .glb file.
    /// </summary>
    [Serializable]
    public partial class GenoTypeLabelingSetup
    {
        public const string DefaultFileName = "Default.glb";

        public char Allele1Symbol = 'X';
        public char Allele2Symbol = 'Y';
        public string Allele1ProbeType = "";
        public string Allele2ProbeType = "";
        public AlleleAxis Allele1Axis = AlleleAxis.X;
        public AlleleAxis Allele2Axis = AlleleAxis.Y;
        /// <summary>Colour of each call as ARGB, indexed by SNPCallDefinition.</summary>
        public int[] CallColors = new int[]
        {
            Color.Red.ToArgb(), Color.Green.ToArgb(), Color.Blue.ToArgb(),
            Color.Yellow.ToArgb(), Color.Black.ToArgb(), Color.Gray.ToArgb(),
        };

        [NonSerialized]
        private Bitmap[] callBitmaps;

        public Color GetCallColor(SNPCallDefinition call)
        {
            return Color.FromArgb(CallColors[(int)call]);
        }

        public void SetCallColor(SNPCallDefinition call, Color color)
        {
            CallColors[(int)call] = color.ToArgb();
        }

        /// <summary>Redraws the call swatches (one 16x16 bitmap per call) in the current colours.</summary>
        public void UpdateCallBitmaps()
        {
            if (callBitmaps != null)
            {
                foreach (Bitmap b in callBitmaps) b.Dispose();
            }
            callBitmaps = new Bitmap[(int)SNPCallDefinition.MAX];
            for (int i = 0; i < callBitmaps.Length; i++)
            {
                callBitmaps[i] = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(callBitmaps[i]))
                {
                    g.Clear(Color.FromArgb(CallColors[i]));
                }
            }
        }

        private bool Allele1OnX { get { return Allele1Axis == AlleleAxis.X; } }

        public string GetXAxisProbeType() { return Allele1OnX ? Allele1ProbeType : Allele2ProbeType; }
        public string GetYAxisProbeType() { return Allele1OnX ? Allele2ProbeType : Allele1ProbeType; }
        public string GetXAxisAlleleLabel() { return (Allele1OnX ? Allele1Symbol : Allele2Symbol).ToString(); }
        public string GetYAxisAlleleLabel() { return (Allele1OnX ? Allele2Symbol : Allele1Symbol).ToString(); }

        /// <summary>Swaps the probe types of the two alleles.</summary>
        public void ReverseProbeTypeDefinition()
        {
            string t = Allele1ProbeType;
            Allele1ProbeType = Allele2ProbeType;
            Allele2ProbeType = t;
        }

        /// <summary>Reads a .glb file; null when it cannot be read.</summary>
        public static GenoTypeLabelingSetup Open(string fileName)
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    return (GenoTypeLabelingSetup)new XmlSerializer(typeof(GenoTypeLabelingSetup)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void SaveAs(GenoTypeLabelingSetup setup, string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(GenoTypeLabelingSetup)).Serialize(stream, setup);
            }
        }

        /// <summary>The default setup (Default.glb of the genotype label folder), or null.</summary>
        public static GenoTypeLabelingSetup GetDefault()
        {
            return Open(Path.Combine(DATA_FILE_PATH.DefaultGenoTypeLabelDirectory, DefaultFileName));
        }

        public static void SaveAsDefault(GenoTypeLabelingSetup setup)
        {
            SaveAs(setup, Path.Combine(DATA_FILE_PATH.DefaultGenoTypeLabelDirectory, DefaultFileName));
        }
    }
}
