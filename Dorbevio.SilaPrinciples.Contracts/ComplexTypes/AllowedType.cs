/*
 * Declares two enums naming the same fourteen value types in different orders, and ItemChoiceType
 * is left out of generated XML schemas. Their implicit numbers follow declaration order, so
 * convert between them by name: Byte is 1 here but 4 in AllowedType.
 */
using System.Xml.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Boolean,

        Byte,

        DateTime,

        Duration,

        Float32,

        Float64,

        Int32,

        Int64,

        Short,

        String,

        unsignedByte,

        unsignedInt,

        unsignedLong,

        unsignedShort,
    }

    /// <summary>
    /// The numeric values differ from ItemChoiceType for most members, since only Boolean shares
    /// the same position, so an integer cast between the two enums gives the wrong type.
    /// </summary>
    [System.SerializableAttribute()]
    public enum AllowedType
    {
        Boolean,

        DateTime,

        Float32,

        Float64,

        Byte,

        Short,

        Int32,

        Int64,

        unsignedByte,

        unsignedShort,

        unsignedInt,

        unsignedLong,

        String,

        Duration,
    }
}
