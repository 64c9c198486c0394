/*
 * Describes a probe as a reporter dye paired with a quencher, both referenced only by name,
 * together with default auto-exposure targets. It writes all of these as GXDElement attributes
 * followed by two explanatory XML comments. The constructor seeds the exposure targets with values
 * that pass DefaultAutoExposure.IsValid.
 */
using System;
using System.Globalization;
using Pelmemex.Common.Seldenor.Tools.Xml;

namespace Pelmemex.VelnoRia.UIControls.DyeQuencherProbeEditor
{
    public class ProbeDefinition
    {
        private String name = "Probe";
        private String description = "";
        private String referenceID = "";
        private String barcode = "";

        /// <summary>
        /// These names link to DyeDefinition and QuencherDefinition only as plain strings; nothing
        /// here checks that those objects exist. They are written as the ReporterDye and Quencher
        /// attributes.
        /// </summary>
        public String DyeName = "";
        public String QuencherName = "";
        /// <summary>
        /// A public struct field rather than a property, so probe.Exposure.dDefaultExposureTime = v
        /// changes this probe's own copy in place.
        /// </summary>
        public DefaultAutoExposure Exposure;

        /// <summary>
        /// Exposure 2, lower 5, desired 15, upper 25 satisfy exposure &gt; 0 and 1 &lt;= lower &lt;
        /// desired &lt; upper &lt;= 99.
        /// </summary>
        public ProbeDefinition()
        {
            Exposure.dDefaultExposureTime = 2;
            Exposure.dTargetInitialDesiredIntensity = 15;
            Exposure.dTargetInitialLowerIntensity = 5;
            Exposure.dTargetInitialUpperIntensity = 25;
        }

        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Not virtual, unlike DyeDefinition's writer. Each exposure value uses the invariant
        /// culture, so 2.5 is always written as "2.5". A null element throws before any attribute
        /// is set.
        /// </summary>
        public void WriteToGXDElement(GXDElement elem)
        {
            if(elem == null)
            {
                throw new GXDException("Failed to create element");
            }
            elem.SetAttribute("Name", Name, true);
            elem.SetAttribute("ReferenceID", ReferenceID, true);
            elem.SetAttribute("Description", Description, true);
            elem.SetAttribute("Barcode", Barcode, true);
            elem.SetAttribute("ReporterDye", DyeName, true);
            elem.SetAttribute("Quencher", QuencherName, true);
            elem.SetAttribute("dDefaultExposureTime", Exposure.dDefaultExposureTime.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("dTargetInitialUpperIntensity", Exposure.dTargetInitialUpperIntensity.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("dTargetInitialDesiredIntensity", Exposure.dTargetInitialDesiredIntensity.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("dTargetInitialLowerIntensity", Exposure.dTargetInitialLowerIntensity.ToString(CultureInfo.InvariantCulture), true);

            // The two comments go after all the attributes and explain the percentage scale to
            // anyone reading the file.
            elem.AddComment(new Comment("The Target intensity is defined as a percentage of the camera dynamic range.  The upper and lower target intensity is used to determine the exposure time"));
            elem.AddComment(new Comment("For example, if the camera is 16 bit, Target intensity 50 means 65536/2."));

        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string ReferenceID
        {
            get { return referenceID; }
            set { referenceID = value; }
        }

        

        public string Barcode
        {
            get { return barcode; }
            set { barcode = value; }
        }

        
    }
}
