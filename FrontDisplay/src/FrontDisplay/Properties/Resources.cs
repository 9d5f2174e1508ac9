using System.Drawing;

namespace FrontDisplay.Properties
{
	/// <summary>
	/// The program's pictures: blank placeholders, the art is not here.
	/// </summary>
	internal static class Resources
	{
		private static Icon _application;

		internal static Icon Application
		{
			// The icon is made once and cached, while every bitmap property returns a new blank
			// bitmap on each read.
			get { return _application ?? (_application = Icon.FromHandle(Blank(32).GetHicon())); }
		}

		internal static Bitmap Music
		{
			get { return Blank(256); }
		}

		internal static Bitmap Power
		{
			get { return Blank(256); }
		}

		internal static Bitmap Reboot
		{
			get { return Blank(128); }
		}

		internal static Bitmap Standby
		{
			get { return Blank(128); }
		}

		internal static Bitmap Shutdown
		{
			get { return Blank(128); }
		}

		private static Bitmap Blank(int size)
		{
			return new Bitmap(size, size);
		}
	}
}
