/*
 * Carries the result of a call: a return code, an optional message and duration, and the device
 * class, as a data contract. ToString lists every public property through TypeDescriptor.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    /// <summary>
    /// Name sets the contract name explicitly to SiLAReturnValue, so it does not depend on the
    /// class name.
    /// </summary>
    [DataContract(Name = "SiLAReturnValue", Namespace = "http://sila-standard.org")]
    [Serializable]
    public class SiLAReturnValue
    {
        [DataMember(IsRequired = true, Order = 1)]
        public Int32 returnCode { get; set; }

        [DataMember(IsRequired = false, Order = 2)]
        public String message { get; set; }

        [DataMember(IsRequired = false, Order = 3)]
        public String duration { get; set; }

        [DataMember(IsRequired = true, Order = 4)]
        public Int32 deviceClass { get; set; }

        public override string ToString()
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendFormat("{0}: ", GetType().Name);
                // Produces text such as "SiLAReturnValue: returnCode=3, message=x, duration=y,
                // deviceClass=0". Any exception returns the fallback line instead.
                foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(this))
                {
                    builder.AppendFormat("{0}={1}, ", pd.Name, pd.GetValue(this));
                }
                return builder.ToString().TrimEnd(',', ' ');
            }
            catch (Exception)
            {
                return string.Format("{0} ToString threw an exception", GetType().Name);
            }
        }
    }
}
