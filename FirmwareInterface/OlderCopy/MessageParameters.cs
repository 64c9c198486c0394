/*
 * Typed message parameters, each with a one-character prefix, a Parse method and a text form. The
 * static constructor registers one instance per type in ParameterTypes, keyed by prefix ('i', 'f',
 * 'c'). Parser code can then find the type by prefix and call Parse on the text. Parse returns a
 * new parameter, or null on bad input instead of throwing; the base class returns null and prefix
 * '\0'.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Globalization;

namespace FirmwareInterface
{
    public class MessageParameter
    {
        private static Dictionary<char, MessageParameter> parameterTypes;

        public static Dictionary<char, MessageParameter> ParameterTypes
        {
            get { return parameterTypes; }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate prefix, so each registered type needs a distinct
        /// Prefix.
        /// </summary>
        static MessageParameter()
        {
            parameterTypes = new Dictionary<char,MessageParameter>();

            MessageParameter parameter;

            // These instances serve as lookup entries; the values passed are not used by Parse.
            parameter = new IntParameter(0);
            parameterTypes.Add(parameter.Prefix, parameter);

            parameter = new DecimalParameter(0);
            parameterTypes.Add(parameter.Prefix, parameter);

            parameter = new CharParameter('c');
            parameterTypes.Add(parameter.Prefix, parameter);
        }

        public virtual MessageParameter Parse(string s)
        {
            return null;
        }

        public virtual char Prefix
        {
            get { return '\0'; }
        }
    }

    public class IntParameter : MessageParameter
    {
        public Int32 Value;

        public IntParameter(Int32 value)
        {
            this.Value = value;
        }

        public override string ToString()
        {
            // Invariant culture keeps the text free of locale-specific signs, so the firmware sees
            // the same format on every machine.
            return this.Value.ToString(CultureInfo.InvariantCulture);
        }

        public override MessageParameter Parse(string s)
        {
            try
            {
                // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
                // separators. Overflow past Int32, bad text or null are caught and give null.
                return new IntParameter(Int32.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            catch
            {
                return null;
            }
        }

        public override char Prefix
        {
            get {return 'i';}
        }
    }

    public class DecimalParameter : MessageParameter
    {
        public Decimal Value;

        public DecimalParameter(Decimal value)
        {
            this.Value = value;
        }

        public override string ToString()
        {
            // Decimal.Round uses banker's rounding to 3 places: 1.2345 becomes "1.234" and 1.2355
            // becomes "1.236".
            return Decimal.Round(Value, 3).ToString(CultureInfo.InvariantCulture);
        }

        public override MessageParameter Parse(string s)
        {
            try
            {
                // NumberStyles.Number also accepts ',' thousands separators and a '.' decimal
                // point in invariant culture.
                return new DecimalParameter(Decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture));
            }
            catch
            {
                return null;
            }
        }

        public override char Prefix
        {
            get { return 'f'; }
        }
    }

    public class CharParameter : MessageParameter
    {
        public char Character;

        public CharParameter(char c)
        {
            this.Character = c;
        }

        public override string ToString()
        {
            return this.Character.ToString();
        }

        public override MessageParameter Parse(string s)
        {
            // Only a string of exactly one character parses; any other length gives null.
            if (s.Length == 1)
            {
                return new CharParameter(s[0]);
            }

            return null;
        }

        public override char Prefix
        {
            get { return 'c'; }
        }
    }
}
