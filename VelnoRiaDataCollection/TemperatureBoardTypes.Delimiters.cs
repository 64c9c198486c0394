namespace VelnoRiaDataCollection
{
    /* The other halves of the coefficient records: the delimiter that joins their coefficients */
    public partial class TemperatureBoardCalCoefficientsRecord
    {
        private const string serializedDelimiter = ",";
    }

    public partial class TemperatureBoardSACompensationCoefficientsRecord
    {
        private const string serializedDelimiter = ",";
    }

    public partial class TemperatureBoardUniCoefficientsRecord
    {
        private const string serializedDelimiter = ",";
    }
}
