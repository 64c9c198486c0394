/*
 * Typed command parameters that print themselves as text and parse text back. A static table keyed
 * by prefix character holds one prototype per type. The message parser picks the prototype by a
 * parameter's first character and calls its Parse on the remaining text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FirmwareInterface
{
	public class MessageParameter
	{
		private static Dictionary<char, MessageParameter> parameterTypes;
		
		public static Dictionary<char, MessageParameter> ParameterTypes {
			get { return parameterTypes; }
		}

		/// <summary>
		/// Each prototype is registered under its own Prefix, so a second type with the same prefix
		/// would make Add throw inside this type initializer.
		/// </summary>
		static MessageParameter()
		{
			parameterTypes = new Dictionary<char, MessageParameter>();
			MessageParameter p;
			
			p = new IntParameter(0);
			parameterTypes.Add(p.Prefix, p);
			
			p = new DecimalParameter(0);
			parameterTypes.Add(p.Prefix, p);
			
			p = new CharParameter('c');
			parameterTypes.Add(p.Prefix, p);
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
	
	public class DecimalParameter : MessageParameter
	{
		public decimal Value;
		public DecimalParameter(decimal value)
		{
			this.Value = value;
		}
		
		/// <summary>
		/// The value is rounded to three places before printing, so 1.181818 goes out as 1.182;
		/// Decimal.Round rounds exact midpoints to even.
		/// </summary>
		public override string ToString()
		{
			// must return using the invariant culture because NumberDecimalSeparator is defined there
			return Decimal.Round(this.Value, 3).ToString(CultureInfo.InvariantCulture);
		}
		
		public override MessageParameter Parse(string s)
		{
			try
			{
				decimal val = decimal.Parse(s, // use the builtin parse for speed
				                            NumberStyles.Number, // only number characters are valid, no currency, no exponential... etc
				                            CultureInfo.InvariantCulture); // use US decimal separator
				return new DecimalParameter(val);
			}
			catch { return null; }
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
			return Character.ToString();
		}
		
		/// <summary>
		/// Only a single character is accepted; empty or longer text yields null, which the message
		/// parser reports as an invalid parameter format.
		/// </summary>
		public override MessageParameter Parse(string s)
		{
			if (s.Length == 1) return new CharParameter( s[0]);
			else return null;
		}

		public override char Prefix
		{
			get { return 'c'; }
		}
	}

}
