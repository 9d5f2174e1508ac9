/*
 * Base for per-format tag readers. Create asks FMOD for the sound's type and returns the MPEG, Ogg
 * Vorbis or FLAC reader, throwing ApplicationException for any other type. getTagValue is the
 * shared helper that reads one named tag from the wrapped sound.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using FMOD;

namespace MPlayer.Core
{
    internal abstract class TagReader
    {
        abstract internal string getArtist();
        abstract internal string getTitle();
        abstract internal string getAlbum();
        abstract internal string getTrack();
        abstract internal string getYear();
        abstract internal string getGenre();
        abstract internal string getComment();

        private readonly Sound _sound;

        internal TagReader(Sound sound)
        {
            _sound = sound;
        }

        internal static TagReader Create(Sound sound)
        {
            SOUND_FORMAT fmt = 0;
            SOUND_TYPE type = 0;
            int channels = 0;
            int bits = 0;

            Utility.ErrorCheck(sound.getFormat(ref type, ref fmt, ref channels, ref bits));
            switch (type)
            {
                case FMOD.SOUND_TYPE.MPEG:
                    {
                        return new Mp3TagReader(sound);
                    }

                case FMOD.SOUND_TYPE.OGGVORBIS:
                    {
                        return new OggTagReader(sound);
                    }

                case FMOD.SOUND_TYPE.FLAC:
                    {
                        return new FlacTagReader(sound);
                    }
            }

            throw new ApplicationException(string.Format("Unsupported sound type: '{0}'", type));
        }

        /// <summary>
        /// Возвращает значение тега с именем name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>Значение тега.</returns>
        protected string getTagValue(string name)
        {
            // Reads the first tag with this name (index 0); any non-OK result gives null. Both
            // string types are copied by datalen and decoded as UTF-8, other types through
            // PtrToStringAuto. NUL characters are then removed and whitespace is trimmed, so the
            // bytes for "Rock" followed by a zero byte give "Rock".
            TAG tag = new TAG();

            RESULT result = _sound.getTag(name, 0, ref tag);
            if (result == RESULT.OK)
            {
                string str;

                if (tag.datatype == TAGDATATYPE.STRING
                 || tag.datatype == TAGDATATYPE.STRING_UTF8)
                {
                    byte[] data = new byte[tag.datalen];
                    Marshal.Copy(tag.data, data, 0, data.Length);
                    str = Encoding.UTF8.GetString(data);
                }
                else
                    str = Marshal.PtrToStringAuto(tag.data);

                return str == null ? null : str.Replace("\0", string.Empty).Trim();
            }

            return null;
        }
    }
}
