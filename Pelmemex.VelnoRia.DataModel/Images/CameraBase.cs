/*
 * Describes a camera sensor. Simple enums and holders cover pixel size, colour format and
 * per-amplifier offset and gain. A small hierarchy of defective areas answers whether a given
 * pixel lies inside each area. CameraBase keeps the sensor description in protected fields behind
 * read-write properties, and two static helpers turn configuration text into the unit and colour
 * enums, mapping anything unrecognised to Unknown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Pelmemex.VelnoRia.DataModel.Images
{
    public enum ePixelResolutionUnit
    {
        /// <summary>
        /// Unknown is the first member, with value 0, so a unit field that was never set reads as
        /// Unknown.
        /// </summary>
        Unknown,
        nm,
        um,
        mm,
    }

    public enum eColorFormat
    {
        /// <summary>
        /// Also value 0, so m_ColorFormat reads as Unknown until it is assigned.
        /// </summary>
        Unknown,
        Monochrome,
        RGB,
    }

    /// <summary>Size of one pixel on the chip, in Unit.</summary>
    [Serializable]
    public class _PixelResolution
    {
        public double X;
        public double Y;
        public ePixelResolutionUnit Unit;
    }

    /// <summary>Offset and gain of one readout amplifier of the sensor.</summary>
    [Serializable]
    public struct _AmplifierParams
    {
        public int iAmplifierXIndex;
        public int iAmplifierYIndex;
        public double dOffset;
        public double dGain;
    }

    /// <summary>A defective area of the sensor, in pixel coordinates.</summary>
    [Serializable]
    public abstract class DefectiveAreaInfo
    {
        public int X;
        public int Y;

        /// <summary>
        /// True when pixel (x, y) lies in the area; X and Y give the area's first pixel.
        /// </summary>
        public abstract bool Contains(int x, int y);
    }

    [Serializable]
    public class DefectivePixelInfo : DefectiveAreaInfo
    {
        public override bool Contains(int x, int y)
        {
            // Matches only the single pixel at (X, Y).
            return x == X && y == Y;
        }

        public override string ToString()
        {
            return string.Format("Pixel ({0},{1})", X, Y);
        }
    }

    /// <summary>A defective rectangle; EndX and EndY are inclusive.</summary>
    [Serializable]
    public class DefectiveRectangleInfo : DefectiveAreaInfo
    {
        public int EndX;
        public int EndY;

        public override bool Contains(int x, int y)
        {
            // Both edges are included: X = 2 with EndX = 4 covers columns 2, 3 and 4, while an
            // EndX below X matches nothing.
            return x >= X && x <= EndX && y >= Y && y <= EndY;
        }

        public override string ToString()
        {
            return string.Format("Rectangle ({0},{1})-({2},{3})", X, Y, EndX, EndY);
        }
    }

    /// <summary>Description of the camera: sensor size and active area, pixel format and resolution, amplifiers, defective areas.</summary>
    [Serializable]
    public partial class CameraBase
    {
        protected Rectangle m_ActiveArea;
        protected Size m_size;
        protected string m_ManufactureName = string.Empty;
        protected string m_ModelName = string.Empty;
        protected string m_SerialNo = string.Empty;
        protected _PixelResolution m_PixelResolution = new _PixelResolution();
        protected int m_ElementSizeInbytes;
        protected int m_BitsPerColorPlane;
        protected eColorFormat m_ColorFormat;
        protected double m_ImageRotationRelatedToChipDefinition;
        public int m_NumberOfXAmplifier;
        public int m_NumberOfYAmplifier;
        protected _AmplifierParams[] m_AmplifierParamsArray;
        protected Point m_TopLeftOfROI;
        /// <summary>
        /// Starts as an empty list; it becomes null only if null is assigned through
        /// DefectivePixels.
        /// </summary>
        protected List<DefectiveAreaInfo> m_DefectiveAreas = new List<DefectiveAreaInfo>();

        public Rectangle ActiveArea { get { return m_ActiveArea; } set { m_ActiveArea = value; } }
        public Size size { get { return m_size; } set { m_size = value; } }
        public string ManufactureName { get { return m_ManufactureName; } set { m_ManufactureName = value; } }
        public string ModelName { get { return m_ModelName; } set { m_ModelName = value; } }
        public string SerialNo { get { return m_SerialNo; } set { m_SerialNo = value; } }
        public _PixelResolution PixelResolution { get { return m_PixelResolution; } set { m_PixelResolution = value; } }
        public int ElementSizeInbytes { get { return m_ElementSizeInbytes; } set { m_ElementSizeInbytes = value; } }
        public int BitsPerColorPlane { get { return m_BitsPerColorPlane; } set { m_BitsPerColorPlane = value; } }
        public eColorFormat ColorFormat { get { return m_ColorFormat; } set { m_ColorFormat = value; } }
        public double ImageRotationRelatedToChipDefinition { get { return m_ImageRotationRelatedToChipDefinition; } set { m_ImageRotationRelatedToChipDefinition = value; } }
        public int NumberOfXAmplifier { get { return m_NumberOfXAmplifier; } set { m_NumberOfXAmplifier = value; } }
        public int NumberOfYAmplifier { get { return m_NumberOfYAmplifier; } set { m_NumberOfYAmplifier = value; } }
        public _AmplifierParams[] AmplifierParamsArray { get { return m_AmplifierParamsArray; } set { m_AmplifierParamsArray = value; } }
        public Point TopLeftOfROI { get { return m_TopLeftOfROI; } set { m_TopLeftOfROI = value; } }

        /// <summary>The defective pixels and rectangles of the sensor.</summary>
        public List<DefectiveAreaInfo> DefectiveAreas { get { return m_DefectiveAreas; } }
        /// <summary>
        /// Returns the same list as DefectiveAreas. The setter replaces that list, so lists fetched
        /// earlier are no longer the camera's list.
        /// </summary>
        public List<DefectiveAreaInfo> DefectivePixels { get { return m_DefectiveAreas; } set { m_DefectiveAreas = value; } }

        public void InitDefectiveAreas()
        {
            // Replaces the list rather than clearing it, so earlier references to the old list
            // keep their entries.
            m_DefectiveAreas = new List<DefectiveAreaInfo>();
        }

        /// <summary>The unit named in the configuration ("um", "nm", "mm"; "µm" and "micron" too), Unknown otherwise.</summary>
        protected static ePixelResolutionUnit ConvertTOPixelResolutionUnit(string unit)
        {
            // Null becomes empty and ends as Unknown; text is trimmed and lower-cased, so " MM "
            // gives mm.
            string u = (unit ?? string.Empty).Trim().ToLowerInvariant();
            if (u == "µm" || u == "micron" || u == "microns" || u == "micrometer") return ePixelResolutionUnit.um;
            ePixelResolutionUnit result;
            // Any other text is matched against the enum member names, ignoring case.
            return Enum.TryParse(u, true, out result) ? result : ePixelResolutionUnit.Unknown;
        }

        /// <summary>The colour format named in the configuration ("Monochrome", "RGB"), Unknown otherwise.</summary>
        protected static eColorFormat ConvertToColorFormat(string colorFormat)
        {
            eColorFormat result;
            // Null or unmatched text gives Unknown, while " rgb " gives RGB.
            return Enum.TryParse((colorFormat ?? string.Empty).Trim(), true, out result) ? result : eColorFormat.Unknown;
        }
    }
}
