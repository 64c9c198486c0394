/*
 * Holds the settings for one named dye and writes them out as attributes of a GXDElement. The
 * settings are text identity fields, emission and excitation wavelengths, optional filter centre
 * wavelengths and bandwidths, a passive-reference flag and an exposure ratio. Every wavelength and
 * bandwidth starts at -1, the value the written XML comment defines as leaving filter choice to
 * the application's algorithm. DefaultAutoExposure holds auto-exposure targets and checks that
 * they fit together; ProbeDefinition embeds one and seeds it with valid values.
 */
using System;
using System.Globalization;
using Pelmemex.Common.Seldenor.Tools.Xml;

namespace Pelmemex.VelnoRia.UIControls.DyeQuencherProbeEditor
{
    /// <summary>
    /// QuencherDefinition derives from this class and reuses its properties, but replaces its
    /// serialization with its own attribute set.
    /// </summary>
    public class DyeDefinition
    {
        bool bCanBeUsedAsPassiveReference;
        String name = "Dye";
        String description = "";
        String referenceID = "";
        String barcode = "";
        /// <summary>
        /// -1 means unset for this and every other wavelength or bandwidth field, and it is written
        /// out unchanged as "-1".
        /// </summary>
        double dEmissionWaveLength = -1;
        double dExcitationWaveLength = -1;
        double dEmissionFilterWaveLength = -1;
        double dEmissionFilterWaveBandwidth = -1;
        /// <summary>
        /// Unlike the wavelength fields, this defaults to 1. It is serialized as the last
        /// attribute.
        /// </summary>
        double dExposureRatio60To20 = 1;

        double dExcitationFilterWaveLength = -1;
        double dExcitationFilterWaveBandwidth = -1;


        /// <summary>
        /// Returns Name, so anything that shows the object as text shows the dye's name.
        /// </summary>
        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Virtual, so a derived definition can emit a different attribute set. An override gets
        /// none of these attributes unless it calls this method.
        /// </summary>
        public virtual void WriteToGXDElement(GXDElement elem)
        {
            // A null element is rejected before any attribute is set, so nothing is half-written
            // and the caller sees a GXDException.
            if (elem == null)
            {
                throw new GXDException("Failed to create element");
            }
            // The text attributes come from the backing fields, so they are written exactly as
            // stored, including empty strings.
            elem.SetAttribute("Name", name, true);
            elem.SetAttribute("ReferenceID", referenceID, true);
            elem.SetAttribute("Description", description, true);
            elem.SetAttribute("Barcode", barcode, true);
            // The doubles are written in the invariant culture (1.5, never "1,5"), as the
            // program's reader (AppDataCollection) and GXDElement.GetAttributeValueAsDouble read them.
            elem.SetAttribute("EmissionWaveLength", EmissionWaveLength.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("ExcitationWaveLength", ExcitationWaveLength.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("EmissionFilterWaveLength", EmissionFilterWaveLength.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("EmissionFilterBandwidth", EmissionFilterWaveBandwidth.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("ExcitationFilterWaveLength", ExcitationFilterWaveLength.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("ExcitationFilterBandwidth", ExcitationFilterWaveBandwidth.ToString(CultureInfo.InvariantCulture), true);
            // bool.ToString gives "True" or "False", whatever the current culture.
            elem.SetAttribute("bCanBeUsedAsPassiveReference", CanBeUsedAsPassiveReference.ToString(), true);
            elem.SetAttribute("ExposureRatio60To20", ExposureRatio60To20.ToString(CultureInfo.InvariantCulture), true);

            // The XML comment is added after all the attributes and documents the -1 convention
            // for anyone reading the saved file.
            elem.AddComment(new Comment("Filter Information is optional, -1: indicates Filter is selected by Application algorithm"));
            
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

        public double EmissionWaveLength
        {
            get { return dEmissionWaveLength; }
            set { dEmissionWaveLength = value; }
        }

        public double ExcitationWaveLength
        {
            get { return dExcitationWaveLength; }
            set { dExcitationWaveLength = value; }
        }

        public bool CanBeUsedAsPassiveReference
        {
            get { return bCanBeUsedAsPassiveReference; }
            set { bCanBeUsedAsPassiveReference = value; }
        }

        public double EmissionFilterWaveLength
        {
            get { return dEmissionFilterWaveLength; }
            set { dEmissionFilterWaveLength = value; }
        }

        public double EmissionFilterWaveBandwidth
        {
            get { return dEmissionFilterWaveBandwidth; }
            set { dEmissionFilterWaveBandwidth = value; }
        }

        public double ExposureRatio60To20
        {
            get { return dExposureRatio60To20; }
            set { dExposureRatio60To20 = value; }
        }

       
        public double ExcitationFilterWaveLength
        {
            get { return dExcitationFilterWaveLength; }
            set { dExcitationFilterWaveLength = value; }
        }

        public double ExcitationFilterWaveBandwidth
        {
            get { return dExcitationFilterWaveBandwidth; }
            set { dExcitationFilterWaveBandwidth = value; }
        }
        


       
    }

     /// <summary>
     /// Auto-exposure targets. Per the comment ProbeDefinition writes beside them, the intensities
     /// are percentages of the camera dynamic range. A default-initialized instance is all zeros
     /// and fails IsValid, because its exposure time is not positive.
     /// </summary>
     public struct DefaultAutoExposure
     {
         public double dDefaultExposureTime;
         public double dTargetInitialUpperIntensity;
         public double dTargetInitialDesiredIntensity;
         public double dTargetInitialLowerIntensity;

         /// <summary>
         /// Returns true only if the exposure time is positive, the upper and lower values each lie
         /// in 1..99 inclusive, and the desired value lies strictly between them. For example,
         /// exposure 2, lower 5, desired 15, upper 25 passes. A desired value of 25 with an upper
         /// of 25 fails because the test is strict.
         /// </summary>
         public bool IsValid()
         {
             if (dDefaultExposureTime <= 0)
                 return false;

             if ((dTargetInitialUpperIntensity < 1) || (dTargetInitialUpperIntensity > 99))
                 return false;

             if ((dTargetInitialLowerIntensity < 1) || (dTargetInitialLowerIntensity > 99))
                 return false;

             // If lower is at or above upper, no desired value can pass, so this test also
             // enforces lower < upper.
             if ((dTargetInitialDesiredIntensity <= dTargetInitialLowerIntensity) || (dTargetInitialDesiredIntensity >= dTargetInitialUpperIntensity))
                 return false;

             return true;
         }
     }
}
