/*
 * Holds a saved colour-scale definition and turns it into per-band colour lookups for a
 * MatrixGridCtrl. The scale has anchor colours, a value range, a band count, a direction and an
 * interpolation mode. GenerateColorLookups converts the anchors to plain colours and asks a
 * GenerateTable overload to build an int-keyed Hashtable of interpolated colours. It then writes
 * out-of-range slots and one ColorLookup per band into the control before refreshing it. Settings
 * go to and from XML through XmlSerializer, with each Color carried as a "NamedColor:Name" or
 * "ARGBColor:a:r:g:b" string because the Color fields themselves are XmlIgnore.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace Pelmemex.VelnoRia.MatrixUI
{
    /// <summary>
    /// Every public field and read/write property not marked XmlIgnore is written by SaveToFile, so
    /// renaming one changes the XML element names that ReadFromFile expects.
    /// </summary>
    [Serializable]
    public class ColorLookupTableGenerator
    {
        /// <summary>
        /// Not persisted; a table read back from XML has an empty FilePath until the caller sets
        /// it.
        /// </summary>
        [XmlIgnore]
        public string FilePath = "";

        private string tablename = "";

        private ColorTransition interpolationtype;

        private Direction datadirection;

        /// <summary>
        /// Ignored by the serializer directly; it travels as the XmlInvalidColor string element
        /// named "InvalidColor".
        /// </summary>
        [XmlIgnore]
        public Color InvalidColor = Color.Black;

        /// <summary>
        /// Only used for uni-directional scales; bi-directional generation replaces it with
        /// -MaxValue.
        /// </summary>
        public float MinValue = 0f;

        public float MaxValue = 40f;

        /// <summary>
        /// Bi-directional generation raises an even count by one, so 16 becomes 17 bands.
        /// </summary>
        public int NumberOfColors = 16;

        public enum Direction
        {
            Uni_Directional,

            Bi_Directional
        };

        public enum ColorTransition
        {
            RGB,

            HSL
        };

        /// <summary>
        /// Holds SerializableColor wrappers, not Color values; GenerateColorLookups and the copy
        /// constructor cast each entry to that type.
        /// </summary>
        [XmlArrayItem(typeof(SerializableColor))]
        public System.Collections.ArrayList ColorArray = new System.Collections.ArrayList();

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build instances in ReadFromFile.
        /// </summary>
        public ColorLookupTableGenerator()
        {
        }

        /// <summary>
        /// Each anchor gets a new SerializableColor, so editing colours in the copy leaves the
        /// source list untouched.
        /// </summary>
        public ColorLookupTableGenerator(ColorLookupTableGenerator src)
        {
            for (int colors = 0; colors < src.ColorArray.Count; colors++)
            {
                SerializableColor color = src.ColorArray[colors] as SerializableColor;
                ColorArray.Add(new SerializableColor(color));
            }
            DataDirection = src.DataDirection;
            FilePath = src.FilePath;
            Interpolation = src.Interpolation;
            InvalidColor = src.InvalidColor;
            this.MaxValue = src.MaxValue;
            this.MinValue = src.MinValue;
            this.NumberOfColors = src.NumberOfColors;
            this.TableName = src.TableName;
        }

        public override string ToString()
        {
            return TableName;
        }

        public string TableName
        {
            get
            {
                return tablename;
            }
            set
            {
                tablename = value;
            }
        }

        /// <summary>
        /// Reads the current direction, so DataDirection must be set before calling; bi-directional
        /// gets three anchors centred on white, uni-directional four.
        /// </summary>
        public void CreateDefaultSpectrum()
        {
            this.ColorArray = new ArrayList();
            if (this.datadirection == Direction.Bi_Directional)
            {
                this.ColorArray.Add(new SerializableColor(Color.Blue));
                this.ColorArray.Add(new SerializableColor(Color.White));
                this.ColorArray.Add(new SerializableColor(Color.Red));
            }
            else
            {
                this.ColorArray.Add(new SerializableColor(Color.Yellow));
                this.ColorArray.Add(new SerializableColor(Color.Orange));
                this.ColorArray.Add(new SerializableColor(Color.Purple));
                this.ColorArray.Add(new SerializableColor(Color.DarkBlue));
            }
            this.Interpolation = ColorTransition.RGB;
        }

        /// <summary>
        /// Failures are reported only through an error message box; the method returns true in
        /// every case.
        /// </summary>
        public bool SaveToFile(string strXMLFile)
        {
            try
            {
                // A bare file name has no directory part, so creation is skipped and the file goes
                // to the current directory.
                string dir = Path.GetDirectoryName(strXMLFile);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                TextWriter tw = new StreamWriter(strXMLFile);
                XmlSerializer s = new XmlSerializer(typeof(ColorLookupTableGenerator));
                s.Serialize(tw, this);
                tw.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "File Save", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return true;
        }

        /// <summary>
        /// Any failure, such as a missing file or malformed XML, yields null rather than an
        /// exception.
        /// </summary>
        public static ColorLookupTableGenerator ReadFromFile(string strXMLFile)
        {
            ColorLookupTableGenerator settings = null;
            try
            {
                FileStream fs = new FileStream(strXMLFile, FileMode.Open, FileAccess.Read);
                XmlSerializer s = new XmlSerializer(typeof(ColorLookupTableGenerator));
                settings = (ColorLookupTableGenerator)s.Deserialize(fs);
                fs.Close();
            }
            catch
            {
                settings = null;
            }
            return settings;
        }

        public enum ColorFormat
        {
            NamedColor,

            ARGBColor
        };

        /// <summary>
        /// The enum name becomes the prefix, e.g. Color.Red gives "NamedColor:Red" and an unnamed
        /// colour gives "ARGBColor:255:10:20:30".
        /// </summary>
        public string SerializeColor(Color color)
        {
            if (color.IsNamedColor)
            {
                return string.Format("{0}:{1}", ColorFormat.NamedColor, color.Name);
            }
            else
            {
                return string.Format("{0}:{1}:{2}:{3}:{4}", ColorFormat.ARGBColor, color.A, color.R, color.G, color.B);
            }
        }

        /// <summary>
        /// Inverse of SerializeColor; "ARGBColor:255:0:128:255" becomes FromArgb(255, 0, 128, 255).
        /// byte.Parse throws on any component outside 0..255, and the prefix match ignores case.
        /// </summary>
        public Color DeserializeColor(string color)
        {
            string[] colors = color.Split(new char[] { ':' });
            switch ((ColorFormat)Enum.Parse(typeof(ColorFormat), colors[0], true))
            {
                case ColorFormat.NamedColor:
                    return Color.FromName(colors[1]);
                case ColorFormat.ARGBColor:
                    {
                        int a = byte.Parse(colors[1]);
                        int r = byte.Parse(colors[2]);
                        int g = byte.Parse(colors[3]);
                        int b = byte.Parse(colors[4]);
                        return Color.FromArgb(a, r, g, b);
                    }
                // Enum.Parse also accepts numeric text, so a prefix such as "7" that matches no
                // member lands here and gives Color.Empty.
                default:
                    return Color.Empty;
            }
        }

        /// <summary>
        /// Wrapper that lets XmlSerializer store a Color inside the ColorArray list as a single
        /// "Color" string element.
        /// </summary>
        public class SerializableColor
        {
            [XmlIgnore]
            public Color color = Color.Black;

            public SerializableColor(Color clr)
            {
                this.color = clr;
            }

            public SerializableColor(SerializableColor clr)
            {
                this.color = clr.color;
            }

            /// <summary>
            /// Required by XmlSerializer, which then assigns XmlColor and so sets the colour.
            /// </summary>
            public SerializableColor()
            {
            }

            public string SerializeColor(Color color)
            {
                if (color.IsNamedColor)
                {
                    return string.Format("{0}:{1}", ColorLookupTableGenerator.ColorFormat.NamedColor, color.Name);
                }
                else
                {
                    return string.Format("{0}:{1}:{2}:{3}:{4}", ColorLookupTableGenerator.ColorFormat.ARGBColor, color.A, color.R, color.G, color.B);
                }
            }

            public Color DeserializeColor(string color)
            {
                string[] colors = color.Split(new char[] { ':' });
                switch ((ColorLookupTableGenerator.ColorFormat)Enum.Parse(typeof(ColorLookupTableGenerator.ColorFormat), colors[0], true))
                {
                    case ColorLookupTableGenerator.ColorFormat.NamedColor:
                        return Color.FromName(colors[1]);
                    case ColorLookupTableGenerator.ColorFormat.ARGBColor:
                        {
                            int a = byte.Parse(colors[1]);
                            int r = byte.Parse(colors[2]);
                            int g = byte.Parse(colors[3]);
                            int b = byte.Parse(colors[4]);
                            return Color.FromArgb(a, r, g, b);
                        }
                    default:
                        return Color.Empty;
                }
            }

            /// <summary>
            /// The serializer reads and writes this string; the setter parses it back into the
            /// ignored color field.
            /// </summary>
            [XmlElement("Color")]
            public string XmlColor
            {
                get
                {
                    return SerializeColor(this.color);
                }
                set
                {
                    this.color = DeserializeColor(value);
                }
            }
        }

        public ColorTransition Interpolation
        {
            get
            {
                return interpolationtype;
            }
            set
            {
                interpolationtype = value;
            }
        }

        public Direction DataDirection
        {
            get
            {
                return datadirection;
            }
            set
            {
                datadirection = value;
            }
        }

        /// <summary>
        /// Carries InvalidColor through XML using the same string format as the anchors.
        /// </summary>
        [XmlElement("InvalidColor")]
        public string XmlInvalidColor
        {
            get
            {
                return SerializeColor(InvalidColor);
            }
            set
            {
                InvalidColor = DeserializeColor(value);
            }
        }

        /// <summary>
        /// Fills control slots 0 to steps+1: slot 0 and slot steps+1 catch values outside the
        /// control's valid range, and slots 1..steps hold the colour bands. It returns false
        /// without touching the control when the control is null or no anchors exist.
        /// </summary>
        public bool GenerateColorLookups(MatrixGridCtrl ctrl)
        {
            if (ctrl == null)
            {
                return false;
            }

            if (ColorArray.Count == 0)
            {
                return false;
            }

            Hashtable hashTable = new Hashtable();
            ArrayList arColors = new ArrayList();
            for (int i = 0; i < this.ColorArray.Count; i++)
            {
                SerializableColor color = (SerializableColor)ColorArray[i];
                arColors.Add(color.color);
            }
            int steps = NumberOfColors;
            // An odd band count gives a bi-directional scale a single middle band, which is white
            // with the default spectrum.
            if ((this.datadirection == Direction.Bi_Directional) && ((steps % 2) == 0))
            {
                steps++;
            }
            GenerateTable(hashTable, arColors, steps, interpolationtype);

            // Cleared before new lookups are set, so no slot from an earlier, longer table is left
            // behind.
            ctrl.ResetColorTable();
            float minvalue = this.MinValue;
            float maxvalue = this.MaxValue;
            // Bi-directional scales are symmetric about zero, so MaxValue 40 spans -40..40.
            if (datadirection == Direction.Bi_Directional)
            {
                minvalue = -MaxValue;
            }
            // Example: uni-directional 0..40 with 16 bands gives 2.5 per band; bi-directional 40
            // with 17 bands gives 80/17, about 4.71.
            float steprange = (float)(maxvalue - minvalue) / (float)steps;

            float ValidDataMinimum = ctrl.ValidDataRangeMin;
            float ValidDataMaximum = ctrl.ValidDataRangeMax;

            // Covers everything below the control's valid minimum, with the lower bound included
            // and the upper bound excluded, so it meets the first band's GreaterEqual minimum
            // without a gap.
            ColorLookup lookupInvalidMin = new ColorLookup();
            lookupInvalidMin.minCompare = ColorLookup.Comparator.GreaterEqual;
            lookupInvalidMin.maxCompare = ColorLookup.Comparator.Less;
            lookupInvalidMin.minimum = float.NegativeInfinity;
            lookupInvalidMin.maximum = ValidDataMinimum;
            lookupInvalidMin.label = "<" + ValidDataMinimum.ToString("0.00");
            lookupInvalidMin.color = InvalidColor;
            ctrl.SetColorLookup(0, lookupInvalidMin);

            ColorLookup lookupInvalidMax = new ColorLookup();
            lookupInvalidMax.minimum = ValidDataMaximum;
            lookupInvalidMax.maximum = float.PositiveInfinity;
            lookupInvalidMax.minCompare = ColorLookup.Comparator.Greater;
            lookupInvalidMax.maxCompare = ColorLookup.Comparator.LesserEqual;
            lookupInvalidMax.label = ">" + lookupInvalidMax.minimum.ToString("0.00");
            lookupInvalidMax.color = InvalidColor;
            // Placed after the last band, so the control's table has steps+2 entries in all.
            ctrl.SetColorLookup(steps + 1, lookupInvalidMax);

            for (int s = 0; s < steps; s++)
            {
                ColorLookup lookup = new ColorLookup();
                // The first band starts at the valid-data minimum instead of minvalue, so values
                // below the scale but still valid take the first colour.
                if (s == 0)
                {
                    lookup.minimum = ctrl.ValidDataRangeMin;
                    lookup.minCompare = ColorLookup.Comparator.GreaterEqual;
                    lookup.label = "<" + (minvalue + steprange).ToString("0.00");
                }
                else
                {
                    lookup.minimum = minvalue + steprange * s;
                    lookup.minCompare = ColorLookup.Comparator.GreaterEqual;
                    // Inner bands are labelled by their midpoint; with 0..40 and 2.5 per band,
                    // band 3 covers 7.5 up to 10 and is labelled "8.75".
                    lookup.label = (steprange / 2.0f + lookup.minimum).ToString("0.00");
                }

                // With a single band this branch also runs and replaces the "<" label with ">"
                // followed by the valid minimum.
                if (s == steps - 1)
                {
                    lookup.maximum = ctrl.ValidDataRangeMax;
                    lookup.maxCompare = ColorLookup.Comparator.LesserEqual;
                    lookup.label = ">" + lookup.minimum.ToString("0.00");
                }
                else
                {
                    lookup.maximum = minvalue + steprange * (s + 1);
                    lookup.maxCompare = ColorLookup.Comparator.Less;
                }

                // GenerateTable stores colours under keys 0..steps-1, matching s here.
                lookup.color = (Color)hashTable[s];
                ctrl.SetColorLookup(s + 1, lookup);
            }

            ctrl.RefreshCellColors();
            return true;
        }

        /// <summary>
        /// Linear per-channel blend rounded to the nearest integer, with alpha forced to 255. Black
        /// to (255,100,0) at 0.5 gives (128,50,0). A percentage outside 0..1 can push a channel
        /// beyond 0..255, which makes Color.FromArgb throw.
        /// </summary>
        public static Color RGBCombine(Color clr1, Color clr2, float percentage)
        {
            int br = (int)Math.Round((clr2.R - clr1.R) * percentage);
            int bg = (int)Math.Round((clr2.G - clr1.G) * percentage);
            int bb = (int)Math.Round((clr2.B - clr1.B) * percentage);
            return Color.FromArgb(255, clr1.R + br, clr1.G + bg, clr1.B + bb);
        }

        /// <summary>
        /// Builds a 100-entry shortest-hue HSL ramp and picks the entry at the truncated
        /// percentage, so blends are quantised to hundredths.
        /// </summary>
        public static Color HSLCombine(Color clr1, Color clr2, float percentage)
        {
            Hashtable table = new Hashtable();
            GenerateTable(table, clr1, clr2, 100, true);
            // Keys run 0..99, so a percentage of 1 gives 100, finds nothing and falls back to
            // clr1. The multi-anchor loop reaches 1 only at the final step, where both colours are
            // the same anchor.
            int num = (int)(percentage * 100f);
            if (table.Contains(num))
            {
                return (Color)table[num];
            }
            return clr1;
        }

        /// <summary>
        /// Spreads steps output colours evenly across the anchors, key j sitting at position
        /// j/(steps-1) along the list. A null hashtable is replaced only locally, so the caller
        /// gets no colours.
        /// </summary>
        public static bool GenerateTable(Hashtable hashtable, ArrayList arColors, int steps, ColorTransition interpolationmode)
        {
            if (hashtable == null)
            {
                hashtable = new Hashtable();
            }
            if (arColors.Count == 0)
            {
                return false;
            }
            else if (steps == 1)
            {
                // A single step yields just the first anchor; a single anchor with more steps
                // repeats that anchor for every key.
                hashtable[0] = (Color)arColors[0];
                return true;
            }

            if (interpolationmode == ColorTransition.RGB)
            {
                int key = 0;
                for (int j = 0; j < steps; j++)
                {
                    // Position along the whole anchor list, from 0 at the first step to 1 at the
                    // last.
                    float num = (1f / ((float)(steps - 1))) * j;

                    // Picks the segment: with 3 anchors and 5 steps, j=1 gives position 0.25,
                    // which lies in segment 0 between anchors 0 and 1.
                    int firstindex = (int)Math.Floor(num * (float)(arColors.Count - 1));
                    int secondindex = firstindex + 1;

                    float percentage = 1f;
                    // Only the final position 1 falls past the last segment; both ends then use
                    // the last anchor at full weight.
                    if (secondindex > arColors.Count - 1)
                    {
                        secondindex = firstindex;
                    }
                    else
                    {
                        float f1 = (float)firstindex / (float)(arColors.Count - 1);
                        float f2 = (float)secondindex / (float)(arColors.Count - 1);
                        // Fraction of the way through the segment; for the j=1 example,
                        // 1-(0.5-0.25)/0.5 gives 0.5.
                        percentage = 1f - (f2 - num) / (f2 - f1);
                    }

                    Color color1 = (Color)arColors[firstindex];
                    Color color2 = (Color)arColors[secondindex];
                    Color clrCombined = RGBCombine(color1, color2, percentage);
                    hashtable[key++] = clrCombined;
                }
            }
            else
            {
                // With exactly two anchors the whole ramp is one shortest-hue HSL sweep instead of
                // per-step 100-entry tables.
                if (arColors.Count == 2)
                {
                    return GenerateTable(hashtable, (Color)arColors[0], (Color)arColors[1], steps, true);
                }

                int key = 0;
                for (int j = 0; j < steps; j++)
                {
                    float num = (1f / ((float)(steps - 1))) * j;

                    int firstindex = (int)Math.Floor(num * (float)(arColors.Count - 1));
                    int secondindex = firstindex + 1;

                    float percentage = 1f;
                    if (secondindex > arColors.Count - 1)
                    {
                        secondindex = firstindex;
                    }
                    else
                    {
                        float f1 = (float)firstindex / (float)(arColors.Count - 1);
                        float f2 = (float)secondindex / (float)(arColors.Count - 1);
                        percentage = 1f - (f2 - num) / (f2 - f1);
                    }

                    Color color1 = (Color)arColors[firstindex];
                    Color color2 = (Color)arColors[secondindex];
                    // Each step builds its own 100-entry table inside HSLCombine, so the cost
                    // grows with steps times 100 conversions.
                    Color hslcolor = HSLCombine(color1, color2, percentage);
                    hashtable[key++] = hslcolor;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a start-middle-end ramp split at percentToMid, which is clamped to 0..1. Any key
        /// that a sub-table leaves empty is filled with white.
        /// </summary>
        public static bool GenerateTable(Hashtable hashtable, Color clrStart, Color clrMiddle, Color clrEnd, int totalsteps, float percentToMid)
        {
            if (hashtable == null)
            {
                hashtable = new Hashtable();
            }
            if (percentToMid < 0)
            {
                percentToMid = 0;
            }
            if (percentToMid > 1)
            {
                percentToMid = 1;
            }

            // Example: 10 steps at 0.35 gives 3 start entries and 7 end entries; the middle colour
            // ends each first part and begins the second, so it appears at keys numStart-1 and
            // numStart.
            int numStart = (int)Math.Floor((double)(totalsteps * percentToMid));
            int numEnd = totalsteps - numStart;

            Hashtable hashStart = new Hashtable();
            bool bSucceed = GenerateTable(hashStart, clrStart, clrMiddle, numStart, true);
            Hashtable hashEnd = new Hashtable();
            // Sub-results are combined with OR, so a true from either half makes the whole call
            // report success.
            bSucceed = bSucceed | GenerateTable(hashEnd, clrMiddle, clrEnd, numEnd, true);

            for (int j = 0; j < numStart; j++)
            {
                Color color = Color.White;
                if (hashStart.Contains(j))
                {
                    color = (Color)hashStart[j];
                }
                hashtable[j] = color;
            }

            for (int j = 0; j < numEnd; j++)
            {
                Color color = Color.White;
                if (hashEnd.Contains(j))
                {
                    color = (Color)hashEnd[j];
                }
                // End entries are shifted by numStart so the two parts form one run from key 0 to
                // totalsteps-1.
                hashtable[j + numStart] = color;
            }
            return bSucceed;
        }

        /// <summary>
        /// Sweeps from clr1 to clr2 in HSL space with H, S and L on a 0..1 scale. Saturation and
        /// lightness change linearly, while hue goes one way or the other around the colour wheel.
        /// The first entry is clr1's HSL and the last is close to clr2.
        /// </summary>
        public static bool GenerateTable(Hashtable hashtable, Color clr1, Color clr2, int steps, bool bForceShorttrack)
        {
            if (hashtable == null)
            {
                hashtable = new Hashtable();
            }
            AdobeColors.AdobeColors.HSL hsl1 = AdobeColors.AdobeColors.RGB_to_HSL(clr1);
            AdobeColors.AdobeColors.HSL hsl2 = AdobeColors.AdobeColors.RGB_to_HSL(clr2);

            // Dividing by steps-1 puts the last of the steps entries on clr2's saturation and
            // lightness.
            float stepS = (float)(hsl2.S - hsl1.S) / (steps - 1);
            float stepL = (float)(hsl2.L - hsl1.L) / (steps - 1);

            // After the wrap checks below, shortdist is the forward (increasing) hue distance from
            // clr1 to clr2 and longdist the backward one. For H 0.9 to 0.1 they become 0.2 and
            // 0.8.
            float shortdist = (float)(hsl2.H - hsl1.H);
            float longdist = (float)(1 - (hsl2.H - hsl1.H));
            if (shortdist < 0)
            {
                shortdist = 1 - Math.Abs(shortdist);
            }
            if (longdist > 1)
            {
                longdist = Math.Abs(longdist) - 1;
            }

            bool bForward = true;
            float samplestep = Math.Abs(shortdist / (steps - 1));
            if (bForceShorttrack)
            {
                float sdist = (float)(hsl2.H - hsl1.H);
                float ldist = (float)(1 - (hsl2.H - hsl1.H));
                if (longdist == shortdist)
                {
                    if (ldist < sdist)
                    {
                        samplestep = Math.Abs(longdist / (steps - 1));
                        bForward = false;
                    }
                    else
                    {
                        bForward = true;
                        samplestep = Math.Abs(shortdist / (steps - 1));
                    }
                }
                // This test sets the final choice in every case: backward when that way is
                // shorter, otherwise forward, including equal distances.
                if (longdist < shortdist)
                {
                    samplestep = Math.Abs(longdist / (steps - 1));
                    bForward = false;
                }
                else
                {
                    bForward = true;
                    samplestep = Math.Abs(shortdist / (steps - 1));
                }
            }
            else
            {
                // Without the shortest-track request, the longer way is taken: H 0.1 to 0.3 steps
                // backward through 0.8 of the wheel, and ties also go backward.
                bForward = true;
                samplestep = Math.Abs(shortdist / (steps - 1));
                if (longdist >= shortdist)
                {
                    samplestep = Math.Abs(longdist / (steps - 1));
                    bForward = false;
                }
            }

            float H = (float)hsl1.H;
            float S = (float)hsl1.S;
            float L = (float)hsl1.L;

            // Each colour is stored before H moves, so key 0 is the start hue and key steps-1 the
            // end hue.
            for (int i = 0; i < steps; i++)
            {
                AdobeColors.AdobeColors.HSL hsl = new AdobeColors.AdobeColors.HSL();
                hsl.H = H;
                hsl.L = L;
                hsl.S = S;

                Color clr = AdobeColors.AdobeColors.HSL_to_RGB(hsl);
                hashtable[i] = clr;

                if (bForward)
                {
                    H += samplestep;
                }
                else
                {
                    H -= samplestep;
                }
                // Keeps H within 0..1 by wrapping around the wheel, so 1.05 becomes 0.05 and -0.1
                // becomes 0.9.
                if (H < 0)
                {
                    H = 1 - Math.Abs(H);
                }
                else if (H > 1)
                {
                    H = Math.Abs(H) - 1;
                }
                S += stepS;
                L += stepL;
            }
            return true;
        }
    }
}
