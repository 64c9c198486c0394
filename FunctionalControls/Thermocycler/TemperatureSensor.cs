/*
 * Holds a sensor's calibration as a voltage range plus a linear slope and offset, and converts
 * between voltage and temperature with that line. Temperature is a runtime value that XML
 * serialization skips.
 */
namespace FunctionalControls.Thermocycler
{
	using System;
	using System.Xml.Serialization;

	[Serializable]
	public class CalibratedTCObject : TCObject
	{
		protected decimal minimumVoltage;

		protected decimal maximumVoltage;

		protected decimal slope;

		protected decimal offset;

		public decimal MinimumVoltage
		{
			get
			{
				return minimumVoltage;
			}
			set
			{
				minimumVoltage = value;
			}
		}

		public decimal MaximumVoltage
		{
			get
			{
				return maximumVoltage;
			}
			set
			{
				maximumVoltage = value;
			}
		}

		public decimal Slope
		{
			get 
			{ 
				return slope; 
			}

			set
			{ 
				slope = value; 
			}
		}

		public decimal Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}

	}

	[Serializable]
	public class TemperatureSensor : CalibratedTCObject
	{
		private int channel;

		private decimal temperature;

		public int Channel
		{
			get
			{
				return channel;
			}
			set
			{
				channel = value;
			}
		}

		[XmlIgnore]
		public decimal Temperature
		{
			get
			{
				return temperature;
			}
			set
			{
				temperature = value;
			}
		}

		/// <summary>
		/// Applies slope and offset but never returns below 0. For example, with slope 20 and
		/// offset -10, 1.5 V gives 20 and 0.2 V gives 0.
		/// </summary>
		public decimal VoltageToTemperature(decimal voltage)
		{
			return Math.Max(0.0M, voltage * slope + offset);
		}

		public TemperatureSensor()
		{
			minimumVoltage = 0;
			maximumVoltage = 5.0M; 
		}

		/// <summary>
		/// Inverts the line and clamps the result to the voltage range. With slope 20 and offset
		/// -10, a temperature of 120 gives 6.5 and is clamped to 5.0. A slope of 0 makes the
		/// decimal division throw.
		/// </summary>
		public decimal TemperatureToVoltage(decimal p)
		{
			return Math.Max(minimumVoltage, Math.Min(maximumVoltage, (p - offset) / slope));
		}

	}
}
