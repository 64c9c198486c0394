/*
 * Defines a quencher as a DyeDefinition with one extra flag. It serializes a narrower attribute
 * set than the base: the passive-reference flag and exposure ratio are not written. The other keys
 * match the base's names, so dyes and quenchers share their text and wavelength attribute names.
 */
using System.Globalization;
using Pelmemex.Common.Seldenor.Tools.Xml;

namespace Pelmemex.VelnoRia.UIControls.DyeQuencherProbeEditor
{
    public class QuencherDefinition:DyeDefinition
    {
        /// <summary>
        /// Written as bEmissionType ("True" or "False"). The written XML comment ties the filter
        /// wavelengths to this flag being true.
        /// </summary>
        bool bEmissionType;
        



        /// <summary>
        /// Replaces the base writer entirely without calling it, so an attribute added to
        /// DyeDefinition's writer does not reach quenchers unless it is repeated here.
        /// </summary>
        public override void WriteToGXDElement(GXDElement elem)
        {
            if (elem == null)
            {
                throw new GXDException("Failed to create element");
            }
            elem.SetAttribute("Name", Name, true);
            elem.SetAttribute("ReferenceID", ReferenceID, true);
            elem.SetAttribute("Description", Description, true);
            elem.SetAttribute("Barcode", Barcode, true);

            elem.SetAttribute("bEmissionType", EmissionType.ToString(), true);
            elem.SetAttribute("EmissionWaveLength", EmissionWaveLength.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("ExcitationWaveLength", ExcitationWaveLength.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("EmissionFilterWaveLength", EmissionFilterWaveLength.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("EmissionFilterBandwidth", EmissionFilterWaveBandwidth.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("ExcitationFilterWaveLength", ExcitationFilterWaveLength.ToString(CultureInfo.InvariantCulture), true);
            elem.SetAttribute("ExcitationFilterBandwidth", ExcitationFilterWaveBandwidth.ToString(CultureInfo.InvariantCulture), true);
            

            elem.AddComment(new Comment("The filter information is needed is bEmissionType is true.  Need to be filled for the immediate future"));
            
        }

        public bool EmissionType
        {
            get { return bEmissionType; }
            set { bEmissionType = value; }
        }

    }
}
