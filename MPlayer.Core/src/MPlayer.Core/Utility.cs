using FMOD;

namespace MPlayer.Core
{
	/// <summary>
	/// Turns FMOD result codes into exceptions.
	/// </summary>
	internal static class Utility
	{
		/// <summary>
		///   Throws FmodException when an FMOD call did not succeed.
		/// </summary>
		/// <param name="result">The result of the FMOD call.</param>
		public static void ErrorCheck(RESULT result)
		{
			// Every result other than OK throws; the message carries the code and its text.
			if (result != RESULT.OK)
				throw new FmodException(string.Format("FMOD error! {0} - {1}", result, Error.String(result)));
		}
	}
}
