/*
 * Renders a palette-indexed animation into a WPF bitmap and exposes it as a brush. Subclasses fill
 * Buffer with palette indices in UpdateBuffer and build the 256-entry palette with
 * SetPaletteColors from UpdateColors. On every timer tick the base class maps each buffer cell
 * through the palette into BGRA bytes and writes the whole frame to Bitmap. Start refreshes the
 * palette before starting the timer, so the theme colors are current from the first frame.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FrontDisplay
{
	public abstract class AnimatedBackground : IAnimatedBackground
	{
		private readonly Int32Rect _rect;
		private readonly int _bytesPerPixel;
		private readonly int _stride;
		private readonly int _arraySize;
		private readonly byte[] _colorArray;

		private readonly DispatcherTimer _timer;

		private readonly int[,] _palette = new int[256, 3];

		private readonly int _imageWidth;
		private readonly int _imageHeight;

		protected abstract void UpdateBuffer();

		protected ImageBrush InternalBrush { get; set; }

		protected WriteableBitmap Bitmap { get; set; }

		protected int[,] Buffer { get; set; }

		protected int ImageWidth
		{
			get
			{
				return _imageWidth;
			}
		}

		protected int ImageHeight
		{
			get
			{
				return _imageHeight;
			}
		}

		protected AnimatedBackground(int imageWidth, int imageHeight)
		{
			_imageWidth = imageWidth;
			_imageHeight = imageHeight;

			Bitmap = new WriteableBitmap(imageWidth, imageHeight, 96, 96, PixelFormats.Bgra32, null);
			_rect = new Int32Rect(0, 0, Bitmap.PixelWidth, Bitmap.PixelHeight);
			// Rounds bits up to whole bytes: Bgra32 gives (32+7)/8 = 4 bytes per pixel, which
			// matches the four bytes written per pixel in the tick loop.
			_bytesPerPixel = (Bitmap.Format.BitsPerPixel + 7) / 8;
			_stride = Bitmap.PixelWidth * _bytesPerPixel;
			_arraySize = _stride * Bitmap.PixelHeight;
			_colorArray = new byte[_arraySize];

			_timer = new DispatcherTimer();
			_timer.Tick += AnimationTimerTick;
			// Roughly 30 frames per second.
			_timer.Interval = TimeSpan.FromMilliseconds(33.333333333333336);

			InternalBrush = new ImageBrush { ImageSource = Bitmap };
		}

		public abstract string Name { get; }

		public abstract void UpdateColors();

		private void AnimationTimerTick(object sender, EventArgs e)
		{
			UpdateBuffer();

			int k = 0;

			// Only the first ImageHeight rows of Buffer are read, so a subclass may keep extra
			// rows below the visible area. Each value read must lie between 0 and 255 to index the
			// palette.
			for (int i = 0; i < _imageHeight; i++)
			{
				for (int j = 0; j < _imageWidth; j++)
				{
					_colorArray[k] = (byte)_palette[Buffer[i, j], 2];
					k++; //B
					_colorArray[k] = (byte)_palette[Buffer[i, j], 1];
					k++; //G
					_colorArray[k] = (byte)_palette[Buffer[i, j], 0];
					k++; //R
					_colorArray[k] = 255;
					k++; //A
				}
			}

			Bitmap.WritePixels(_rect, _colorArray, _stride, 0);
		}

		protected void SetPaletteColors(Color startColor, Color endColor, int start, int end)
		{
			int range = end - start;
			int redDelta = startColor.R - endColor.R;
			int greenDelta = startColor.G - endColor.G;
			int blueDelta = startColor.B - endColor.B;

			// Fills entries start through end-1 with a linear blend. For example, with start 0,
			// end 80 and red going from 200 to 40, the delta is 160 and entry 40 gets 200 -
			// 40*160/80 = 120. Entry end itself is left for the next segment, and start equal to
			// end writes nothing.
			for (var i = 0; i < range; i++)
			{
				_palette[i + start, 0] = startColor.R - ((i * redDelta) / range);
				_palette[i + start, 1] = startColor.G - ((i * greenDelta) / range);
				_palette[i + start, 2] = startColor.B - ((i * blueDelta) / range);
			}
		}

		public Brush Brush
		{
			get { return InternalBrush; }
		}

		public void Start()
		{
			UpdateColors();
			_timer.Start();
		}

		public void Stop()
		{
			_timer.Stop();
		}
	}
}
