/*
 * Carries spectrum data for the left and right channels together with a length.
 */
using System;

namespace MPlayer.Common
{
	public class SpectrumInfo
	{
		public int Length;
		public Single[] Left;
		public Single[] Right;
	}
}
