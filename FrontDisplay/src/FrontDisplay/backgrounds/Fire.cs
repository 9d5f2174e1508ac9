/*
 * Simulates fire in a buffer of palette indices. Each frame spreads heat upward by averaging
 * neighbours, cools every cell, and reseeds the bottom rows with random hot spots. The buffer has
 * four more rows than the visible image, so the seeding rows stay hidden. UpdateColors maps
 * indices 0 to 255 onto a three-stop theme gradient.
 */
using System;
using System.Collections.Generic;

namespace FrontDisplay
{
	public class Fire : AnimatedBackground
	{
		private const int K1 = 20;
		private const int K2 = 6;
		private int _bufWidth;
		private int _bufHeight;

		private int _grow;
		private bool _isGrowing = true;
		private double _growInc = 1;
		private static int _maxGrow = 180;

		public Fire() : base(400, 40) //400x40
		{
			Initialize();
		}

		protected Fire(int imageWidth, int imageHeight, bool isGrowing)
			: base(imageWidth, imageHeight)
		{
			_isGrowing = isGrowing;
			Initialize();
		}

		private void Initialize()
		{
			_bufWidth = ImageWidth;
			_bufHeight = ImageHeight + 4;
			Buffer = new int[_bufHeight, _bufWidth];
		}

		public override string Name
		{
			get { return "Fire"; }
		}

		protected override void UpdateBuffer()
		{
			var rnd = new Random(DateTime.Now.Millisecond);

			// Each cell of row i-1 becomes the average of the row i cell, its left and right
			// neighbours, and the cell below in row i+1. Columns wrap around, so column 0 uses the
			// last column as its left neighbour.
			for (int i = 1; i < _bufHeight - 1; i++)
			{
				for (int j = 0; j < _bufWidth; j++)
				{
					if (j == 0)
						Buffer[i - 1, j] = (Buffer[i, j] + Buffer[i, _bufWidth - 1] + Buffer[i, j + 1] + Buffer[i + 1, j]) >> 2; // middle = average of left...
					else if (j == _bufWidth - 1)
						Buffer[i - 1, j] = (Buffer[i, j] + Buffer[i, j - 1] + Buffer[i, 0] + Buffer[i + 1, j]) >> 2; // ... pixels above ...
					else
						Buffer[i - 1, j] = (Buffer[i, j] + Buffer[i, j - 1] + Buffer[i, j + 1] + Buffer[i + 1, j]) >> 2; // ... and below

					// Cooling never drives a value below zero: 25 drops to 5, 10 drops to 4, and 2
					// drops to 0.
					if (Buffer[i, j] >= K1) // subtract consty1, but avoid going negative.
						Buffer[i, j] -= K1; // fire top is smoldering embers
					else if (Buffer[i, j] >= K2)
						Buffer[i, j] -= K2;
					else
					{ 
						if (Buffer[i, j] > 0) Buffer[i, j]--;
						if (Buffer[i, j] > 0) Buffer[i, j]--;
						if (Buffer[i, j] > 0) Buffer[i, j]--;
					}
				}
			}

			int d = 0;
			for (int i = 0; i < _bufWidth; i++)
			{
				// In about half the columns d is re-rolled to 0 or 256; otherwise the previous
				// column's value carries over, which gives runs of hot or cold columns. The
				// second-to-last row adds the growth offset and is capped at 255.
				if (rnd.Next(10) < 5) d = rnd.Next(2) * 256; // inject a burst of hot particles
				Buffer[_bufHeight - 2, i] = ((d + _grow) < 256) ? d + _grow : 255;
				Buffer[_bufHeight - 1, i] = d; // ... at the bottom of the fire
			}

			if (_isGrowing)
			{
				// _grow moves by _growInc each frame. Once it passes 180 the step becomes 0 or -1,
				// and at 0 or below it becomes 0 or 1. A zero step holds _grow where it is until a
				// later frame rolls again.
				_grow += (int) _growInc;
				if (_grow > _maxGrow)
					_growInc = -rnd.Next(2);
				else if (_grow <= 0)
					_growInc = rnd.Next(2);
			}
		}

		public override void UpdateColors()
		{
			// Places the top color at index 0, the middle color at 80 and the bottom color at 255.
			// Each pair of neighbouring stops fills the palette between them.
			var stops = new List<ColorStop>
			            	{
			            		new ColorStop(ThemeManager.BackgroundTop.Color, 0),
			            		new ColorStop(ThemeManager.Background.Color, 80),
			            		new ColorStop(ThemeManager.BackgroundBottom.Color, 255),
			            	};

			for (int i = 0; i < stops.Count - 1; i++)
			{
				SetPaletteColors(stops[i].Color, stops[i + 1].Color, stops[i].Pos, stops[i + 1].Pos);
			}
		}
	}
}
