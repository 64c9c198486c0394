using System;
using System.Collections.Generic;
using System.Drawing;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// Definition of one chip type, read from a file of the chip-definitions folder (see
    /// VelnoRiaChip): identification, the chamber geometry, the sample and reagent containers and
    /// the acquisition settings. Public fields so that the plain XML form maps onto them.
    /// </summary>
    [Serializable]
    public partial class ChipDefinition
    {
        public string Name = "";
        public string GUID = "";
        public string Description = "";
        /// <summary>Chip type name shown to the user (e.g. "48.48").</summary>
        public string Type = "";
        /// <summary>Barcode prefix that identifies this chip type.</summary>
        public string ManufactureID = "";
        /// <summary>Bit mask of the VelnoRiaApplications this chip can run.</summary>
        public uint ApplicationTypes;
        /// <summary>True when the chip's blocks are used one run at a time and tracked in ChipUsageDB.</summary>
        public bool ChipBlockTracking;
        /// <summary>Days after first use during which the remaining blocks may still be used.</summary>
        public int ExpirationDays;
        public ChamberInfo CamberInformation = new ChamberInfo();
        public Container sampleContainer = new Container();
        public Container reagentContainer = new Container();
        public AcquisitionSetting AcquisitionSettings = new AcquisitionSetting();
        public AnalysisSetting AnalysisSettings = new AnalysisSetting();

        /// <summary>True when the barcode starts with this chip's manufacture ID.</summary>
        public bool IsMyManufactureID(string barcode)
        {
            return !string.IsNullOrEmpty(barcode) && !string.IsNullOrEmpty(ManufactureID)
                && barcode.StartsWith(ManufactureID, StringComparison.Ordinal);
        }

        /// <summary>A pair of lengths in micrometres.</summary>
        [Serializable]
        public struct Dimension
        {
            public double dX;
            public double dY;
        }

        /// <summary>Inlets of one side of the chip (samples or reagents).</summary>
        [Serializable]
        public class Container
        {
            public int iNumberOfWells;
        }

        [Serializable]
        public class AcquisitionSetting
        {
            public double FocusOffset;
            public double PostFocusOffset;
            public double dContactOffset;
            public double CoarseFocusRange;
            public double CoarseFocusStepping;
            public double FineFocusRange;
            public double FineFocusStepping;
            public bool bUseVacuum;
            public double dDefaultTemperature;
        }

        [Serializable]
        public partial class AnalysisSetting
        {
            public double dChamberlOuterBorderInPixel;
        }

        /// <summary>One block of a block-tracked chip, with the chip definition its chambers follow.</summary>
        [Serializable]
        public class BlockInfo
        {
            public string BlockTitle = "";
            public string AbreviatedTitle = "";
            public string BlockChipDef = "";
            public int[] SampeToChamberMapping = new int[0];
            public int[] ReagentToChamberMapping = new int[0];
        }

        /// <summary>
        /// Chamber geometry: blocks of chambers laid out on a grid, sizes and pitches in
        /// micrometres, and for block-tracked chips which blocks are used or selected.
        /// </summary>
        [Serializable]
        public partial class ChamberInfo
        {
            /// <summary>How reagents map onto the chamber matrix: one reagent per matrix column or per row.</summary>
            public enum eMappingMethod
            {
                MatrixColumn,
                MatrixRow,
                eMethodA,
            }

            public Point NumOfChambersPerBlock;
            public Point NumOfBlocks = new Point(1, 1);
            public Dimension ChamberSize;
            /// <summary>Chamber pitch inside a block.</summary>
            public Dimension Intra_Block_ChamberSpacing;
            /// <summary>Block pitch.</summary>
            public Dimension Inter_Block_Spacing;
            public eMappingMethod ReagentMappingMethod = eMappingMethod.MatrixColumn;
            public BlockInfo[] BlockInfoArray = new BlockInfo[0];

            [NonSerialized, System.Xml.Serialization.XmlIgnore]
            private bool[] activeBlocks;
            [NonSerialized, System.Xml.Serialization.XmlIgnore]
            private bool[] usedBlocks;
            [NonSerialized, System.Xml.Serialization.XmlIgnore]
            private DateTime[] blockAcquisitionTimes;

            public int TotalNumberOfChambers
            {
                get { return NumOfChambersPerBlock.X * NumOfChambersPerBlock.Y * NumOfBlocks.X * NumOfBlocks.Y; }
            }

            /// <summary>Blocks selected for the coming run; the array is live, the block selector sets its entries.</summary>
            public bool[] GetActiveBlocks()
            {
                if (activeBlocks == null)
                {
                    activeBlocks = new bool[BlockInfoArray.Length];
                }
                return activeBlocks;
            }

            public bool IsAnyActiveBlock()
            {
                return Array.IndexOf(GetActiveBlocks(), true) >= 0;
            }

            /// <summary>
            /// Records which blocks earlier runs used and when; used blocks can no longer be
            /// selected, so they are dropped from the active ones.
            /// </summary>
            public void SetUsedBlocks(bool[] used, DateTime[] acquisitionTimes)
            {
                usedBlocks = used;
                blockAcquisitionTimes = acquisitionTimes;
                bool[] active = GetActiveBlocks();
                for (int i = 0; used != null && i < used.Length && i < active.Length; i++)
                {
                    if (used[i])
                    {
                        active[i] = false;
                    }
                }
            }

            /// <summary>Blocks earlier runs used (see SetUsedBlocks) and when; null until set.</summary>
            public bool[] GetUsedBlocks() { return usedBlocks; }
            public DateTime[] GetBlockAcquisitionTimes() { return blockAcquisitionTimes; }

            public string[] GetBlockAbreviatedNames()
            {
                string[] names = new string[BlockInfoArray.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = BlockInfoArray[i].AbreviatedTitle;
                }
                return names;
            }

            /// <summary>
            /// Pixel rectangle of a block in an image of the whole chip, the chip being centred in
            /// the image. Blocks are numbered row by row in chip coordinates; the rectangle is turned
            /// with the camera rotation (0, 90, 180 or 270 degrees). With a margin, half a chamber
            /// pitch is added on every side. scale multiplies the micrometre sizes.
            /// </summary>
            public void GetBlockLocation(int blockIndex, bool withMargin, double scale, int imageWidth, int imageHeight,
                double rotation, double pixelResolutionX, double pixelResolutionY,
                ref int left, ref int top, ref int width, ref int height)
            {
                int bx = blockIndex % NumOfBlocks.X;
                int by = blockIndex / NumOfBlocks.X;
                double blockW = (NumOfChambersPerBlock.X - 1) * Intra_Block_ChamberSpacing.dX + ChamberSize.dX;
                double blockH = (NumOfChambersPerBlock.Y - 1) * Intra_Block_ChamberSpacing.dY + ChamberSize.dY;
                double chipW = (NumOfBlocks.X - 1) * Inter_Block_Spacing.dX + blockW;
                double chipH = (NumOfBlocks.Y - 1) * Inter_Block_Spacing.dY + blockH;
                double x = bx * Inter_Block_Spacing.dX - chipW / 2;
                double y = by * Inter_Block_Spacing.dY - chipH / 2;
                double w = blockW, h = blockH;
                if (withMargin)
                {
                    x -= Intra_Block_ChamberSpacing.dX / 2;
                    y -= Intra_Block_ChamberSpacing.dY / 2;
                    w += Intra_Block_ChamberSpacing.dX;
                    h += Intra_Block_ChamberSpacing.dY;
                }
                // turn the rectangle (about the chip centre) into image orientation
                int quarterTurns = ((int)Math.Round(rotation / 90.0) % 4 + 4) % 4;
                for (int i = 0; i < quarterTurns; i++)
                {
                    double nx = -(y + h), ny = x;
                    x = nx; y = ny;
                    double t = w; w = h; h = t;
                }
                left = (int)Math.Round(imageWidth / 2.0 + x * scale / pixelResolutionX);
                top = (int)Math.Round(imageHeight / 2.0 + y * scale / pixelResolutionY);
                width = (int)Math.Round(w * scale / pixelResolutionX);
                height = (int)Math.Round(h * scale / pixelResolutionY);
                left = Math.Max(0, left);
                top = Math.Max(0, top);
                width = Math.Min(width, imageWidth - left);
                height = Math.Min(height, imageHeight - top);
            }
        }
    }
}
