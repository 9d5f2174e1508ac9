namespace MPlayer.Core
{
	/// <summary>
	/// The array index is the genre number, taken from TagLib's list.
	/// </summary>
	internal static class ID3v1
	{
		/// <summary>
		///   ID3v1 genre names by their number.
		/// </summary>
		public static readonly string[] Genre = TagLib.Genres.Audio;
	}
}
