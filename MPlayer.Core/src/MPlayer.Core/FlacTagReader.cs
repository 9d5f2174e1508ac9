/*
 * Reads FLAC tags from an FMOD sound by mapping each field to one fixed tag name through the base
 * getTagValue, with no fallback name.
 */
#region Usings

using FMOD;

#endregion

namespace MPlayer.Core
{
	internal class FlacTagReader : TagReader
	{
		public FlacTagReader(Sound sound) : base(sound)
		{
		}

		internal override string getArtist()
		{
			return getTagValue("ARTIST");
		}

		internal override string getTitle()
		{
			return getTagValue("TITLE");
		}

		internal override string getAlbum()
		{
			return getTagValue("ALBUM");
		}

		internal override string getTrack()
		{
			return getTagValue("TRACKNUMBER");
		}

		internal override string getYear()
		{
			return getTagValue("DATE");
		}

		internal override string getGenre()
		{
			return getTagValue("GENRE");
		}

		internal override string getComment()
		{
			// Unlike the other keys here, this one is mixed case.
			return getTagValue("Comment");
		}
	}
}
