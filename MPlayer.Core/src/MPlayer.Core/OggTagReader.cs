/*
 * Reads Ogg tags, trying lowercase names before uppercase ones for artist, title and album; the
 * other fields use one name each.
 */
#region Usings

using FMOD;

#endregion

namespace MPlayer.Core
{
	internal class OggTagReader : TagReader
	{
		public OggTagReader(Sound sound) : base(sound)
		{
		}

		internal override string getArtist()
		{
			return getTagValue("artist") ?? getTagValue("ARTIST");
		}

		internal override string getTitle()
		{
			return getTagValue("title") ?? getTagValue("TITLE");
		}

		internal override string getAlbum()
		{
			return getTagValue("album") ?? getTagValue("ALBUM");
		}

		internal override string getTrack()
		{
			// These keys are passed exactly as written, in mixed case, with no fallback.
			return getTagValue("Tracknumber");
		}

		internal override string getYear()
		{
			return getTagValue("Date");
		}

		internal override string getGenre()
		{
			return getTagValue("genre");
		}

		internal override string getComment()
		{
			return getTagValue("comment");
		}
	}
}
