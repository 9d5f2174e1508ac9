/*
 * Reads MP3 tags by trying the ID3v2 frame name first and falling back to a second name when the
 * first yields null.
 */
#region Usings

using System;
using FMOD;

#endregion

namespace MPlayer.Core
{
	internal class Mp3TagReader : TagReader
	{
		public Mp3TagReader(Sound sound) : base(sound)
		{
		}

		internal override string getArtist()
		{
			return getTagValue("TPE1") ?? getTagValue("ARTIST");
		}

		internal override string getTitle()
		{
			return getTagValue("TIT2") ?? getTagValue("TITLE");
		}

		internal override string getAlbum()
		{
			return getTagValue("TALB") ?? getTagValue("ALBUM");
		}

		internal override string getTrack()
		{
			return getTagValue("TRCK") ?? getTagValue("TRACK");
		}

		internal override string getYear()
		{
			return getTagValue("TYER") ?? getTagValue("YEAR");
		}

		internal override string getGenre()
		{
			string genre = getTagValue("TCON");
			if (genre == null)
			{
				genre = getTagValue("GENRE");
				if (genre != null)
				{
					// The fallback genre is treated as a numeric index into ID3v1.Genre. An index
					// at or past the table's length returns the raw value, and a non-numeric
					// string makes Convert.ToInt32 throw.
					var index = Convert.ToInt32(genre);
					if (index < ID3v1.Genre.Length)
						return ID3v1.Genre[index];
				}
			}

			return genre;
		}

		internal override string getComment()
		{
			return getTagValue("COMMENT");
		}
	}
}
