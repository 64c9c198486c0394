/*
 * Wraps an int as a message parameter that writes and reads its text in invariant culture, tagged
 * by the prefix 'i'.
 */
using System.Globalization;

namespace FirmwareInterface
{
    public class IntParameter : MessageParameter
    {
        public int Value;

        public IntParameter(int value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public override MessageParameter Parse(string s)
        {
            try
            {
                int value = int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
                return new IntParameter(value);
            }
            catch
            {
                // Any parse failure, such as null, overflow or non-numeric text, returns null
                // instead of throwing.
                return null;
            }
        }
        public override char Prefix => 'i';
    }
}
