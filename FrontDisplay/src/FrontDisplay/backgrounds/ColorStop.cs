/*
 * Pairs a color with a palette position, marking one point of a gradient.
 */
using System.Windows.Media;

namespace FrontDisplay
{
	internal class ColorStop
	{
		public int Pos { get; set; }

		public Color Color { get; set; }

		public ColorStop(Color color, int pos)
		{
			Pos = pos;
			Color = color;
		}
	}
}
