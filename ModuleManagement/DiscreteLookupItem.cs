/*
 * Maps one integer discrete value to a display label, color and shape.
 */
using System.Drawing;

namespace ModuleManagement
{
	public class DiscreteLookupItem
	{
		public DiscreteLookupItem()
		{
		}

		public int DiscreteValue;
		public string DisplayLabel;
		public Color DisplayColor;
        public int DisplayShape;
	}
}
