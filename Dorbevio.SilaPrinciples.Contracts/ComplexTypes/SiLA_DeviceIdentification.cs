/*
 * Identifies a device by its service description link, interface and device-class versions,
 * sub-device classes, and maker, name, serial number and firmware version, as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    [DataContract(Namespace = "http://sila-standard.org")]
    public class SiLA_DeviceIdentification
    {
        [DataMember(IsRequired = false, Order = 1)]
        public String Wsdl { get; set; }

        [DataMember(IsRequired = false, Order = 2)]
        public String SiLAInterfaceVersion { get; set; }

        /// <summary>
        /// This is the only member the contract requires. Every other member may be missing.
        /// </summary>
        [DataMember(IsRequired = true, Order = 3)]
        public Int32 SiLADeviceClass { get; set; }

        [DataMember(IsRequired = false, Order = 4)]
        public String SiLADeviceClassVersion { get; set; }

        /// <summary>
        /// Holds the classes of any sub-devices. When the data lacks this member, it stays null
        /// after deserialization.
        /// </summary>
        [DataMember(IsRequired = false, Order = 5)]
        public Int32[] SiLASubDeviceClass { get; set; }

        [DataMember(IsRequired = false, Order = 6)]
        public String DeviceManufacturer { get; set; }

        [DataMember(IsRequired = false, Order = 7)]
        public String DeviceName { get; set; }

        [DataMember(IsRequired = false, Order = 8)]
        public String DeviceSerialNumber { get; set; }

        [DataMember(IsRequired = false, Order = 9)]
        public String DeviceFirmwareVersion { get; set; }
    }
}
