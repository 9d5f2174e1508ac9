// Stand-in for the FMOD Ex sound engine (namespace FMOD), written from what MPlayer.Core calls.
// It is a device with no sound output: a stream is the real file, whose format, tags and length
// are read with TagLibSharp, and a channel's position runs on a clock from the moment it plays.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_FORMAT,
        ERR_INVALID_HANDLE,
        ERR_OUTPUT_CREATEBUFFER,
        ERR_TAGNOTFOUND
    }

    public static class Error
    {
        public static string String(RESULT errcode)
        {
            switch (errcode)
            {
                case RESULT.OK: return "No errors.";
                case RESULT.ERR_FILE_NOTFOUND: return "File not found.";
                case RESULT.ERR_FORMAT: return "Unsupported file or audio format.";
                case RESULT.ERR_INVALID_HANDLE: return "An invalid object handle was used.";
                case RESULT.ERR_OUTPUT_CREATEBUFFER: return "Error creating hardware sound buffer.";
                case RESULT.ERR_TAGNOTFOUND: return "The specified tag could not be found or there are no tags.";
                default: return "Unknown error.";
            }
        }
    }

    [Flags]
    public enum MODE : uint
    {
        _2D = 0x00000008,
        SOFTWARE = 0x00000040,
        CREATESTREAM = 0x00000080,
        UNICODE = 0x01000000
    }

    [Flags]
    public enum CAPS
    {
        NONE = 0,
        HARDWARE_EMULATED = 0x20
    }

    [Flags]
    public enum INITFLAG
    {
        NORMAL = 0
    }

    public enum OUTPUTTYPE { AUTODETECT, NOSOUND }
    public enum SPEAKERMODE { RAW, MONO, STEREO }
    public enum SOUND_FORMAT { NONE, PCM16, PCMFLOAT }
    public enum SOUND_TYPE { UNKNOWN, FLAC, MPEG, OGGVORBIS }
    public enum DSP_RESAMPLER { NOINTERP, LINEAR }
    public enum DSP_FFT_WINDOW { RECT, BLACKMAN }
    public enum CHANNELINDEX { FREE = -1, REUSE = -2 }
    public enum TIMEUNIT { MS = 1 }
    public enum TAGTYPE { UNKNOWN, ID3V1, ID3V2, VORBISCOMMENT }
    public enum TAGDATATYPE { BINARY, INT, FLOAT, STRING, STRING_UTF16, STRING_UTF16BE, STRING_UTF8 }

    [StructLayout(LayoutKind.Sequential)]
    public struct GUID
    {
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Data4;
    }

    public struct TAG
    {
        public TAGTYPE type;
        public TAGDATATYPE datatype;
        public string name;
        public IntPtr data;
        public uint datalen;
        public bool updated;
    }

    public static class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    public class System
    {
        private const string DriverName = "No sound (FMOD stand-in)";

        public RESULT getVersion(ref uint version)
        {
            version = 0x00044400;
            return RESULT.OK;
        }

        public RESULT getNumDrivers(ref int numdrivers)
        {
            numdrivers = 1;
            return RESULT.OK;
        }

        public RESULT getDriverInfo(int id, StringBuilder name, int namelen, ref GUID guid)
        {
            name.Clear().Append(DriverName.Length < namelen ? DriverName : DriverName.Substring(0, namelen - 1));
            return RESULT.OK;
        }

        public RESULT getDriverCaps(int id, ref CAPS caps, ref int minfrequency, ref int maxfrequency, ref SPEAKERMODE controlpanelspeakermode)
        {
            // The caps and frequency range are fixed here whatever the id; FMOD reports those of
            // the driver.
            caps = CAPS.NONE;
            minfrequency = 8000;
            maxfrequency = 48000;
            controlpanelspeakermode = SPEAKERMODE.STEREO;
            return RESULT.OK;
        }

        public RESULT setOutput(OUTPUTTYPE output) { return RESULT.OK; }
        public RESULT setDriver(int driver) { return driver == 0 ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
        public RESULT setSpeakerMode(SPEAKERMODE speakermode) { return RESULT.OK; }
        public RESULT setDSPBufferSize(uint bufferlength, int numbuffers) { return RESULT.OK; }
        public RESULT setSoftwareFormat(int samplerate, SOUND_FORMAT format, int numoutputchannels, int maxinputchannels, DSP_RESAMPLER resamplemethod) { return RESULT.OK; }
        public RESULT init(int maxchannels, INITFLAG flags, IntPtr extradriverdata) { return RESULT.OK; }
        public RESULT close() { return RESULT.OK; }
        public RESULT release() { return RESULT.OK; }

        public RESULT getSpectrum(float[] spectrumarray, int numvalues, int channeloffset, DSP_FFT_WINDOW windowtype)
        {
            // Nothing is decoded, so every band is silent.
            Array.Clear(spectrumarray, 0, Math.Min(numvalues, spectrumarray.Length));
            return RESULT.OK;
        }

        public RESULT createStream(string name_or_data, MODE mode, ref Sound sound)
        {
            // With MODE.UNICODE the caller hands the UTF-16 bytes of the name as one-byte characters.
            if ((mode & MODE.UNICODE) != 0 && name_or_data.IndexOf('\0') >= 0)
            {
                name_or_data = Encoding.Unicode.GetString((Encoding.Default.IsSingleByte ? Encoding.Default : Encoding.GetEncoding(28591)).GetBytes(name_or_data));
            }

            if (!File.Exists(name_or_data))
            {
                return RESULT.ERR_FILE_NOTFOUND;
            }

            try
            {
                using (var file = TagLib.File.Create(name_or_data))
                {
                    var type = file is TagLib.Mpeg.AudioFile ? SOUND_TYPE.MPEG
                        : file is TagLib.Ogg.File ? SOUND_TYPE.OGGVORBIS
                        : file is TagLib.Flac.File ? SOUND_TYPE.FLAC
                        : SOUND_TYPE.UNKNOWN;
                    if (type == SOUND_TYPE.UNKNOWN || file.Properties == null || file.Properties.Duration <= TimeSpan.Zero)
                    {
                        return RESULT.ERR_FORMAT;
                    }

                    sound = new Sound(type, (uint)file.Properties.Duration.TotalMilliseconds, ReadTags(file));
                    return RESULT.OK;
                }
            }
            catch (Exception)
            {
                return RESULT.ERR_FORMAT;
            }
        }

        // Tags under the names FMOD gives them: ID3v2 frame ids, ID3v1 names, Vorbis comment names.
        private static List<KeyValuePair<string, string>> ReadTags(TagLib.File file)
        {
            var tags = new List<KeyValuePair<string, string>>();
            var id3v2 = file.GetTag(TagLib.TagTypes.Id3v2) as TagLib.Id3v2.Tag;
            if (id3v2 != null)
            {
                foreach (var frame in id3v2.GetFrames<TagLib.Id3v2.TextInformationFrame>())
                {
                    // TagLib reads an ID3v2.3 TYER frame as TDRC; FMOD names it as the file has it.
                    var id = frame.FrameId.ToString();
                    tags.Add(new KeyValuePair<string, string>(id == "TDRC" && id3v2.Version < 4 ? "TYER" : id, string.Join("/", frame.Text)));
                }
            }

            var id3v1 = file.GetTag(TagLib.TagTypes.Id3v1) as TagLib.Id3v1.Tag;
            if (id3v1 != null)
            {
                tags.Add(new KeyValuePair<string, string>("TITLE", id3v1.Title));
                tags.Add(new KeyValuePair<string, string>("ARTIST", id3v1.FirstPerformer));
                tags.Add(new KeyValuePair<string, string>("ALBUM", id3v1.Album));
                tags.Add(new KeyValuePair<string, string>("YEAR", id3v1.Year == 0 ? null : id3v1.Year.ToString()));
                tags.Add(new KeyValuePair<string, string>("COMMENT", id3v1.Comment));
                tags.Add(new KeyValuePair<string, string>("TRACK", id3v1.Track == 0 ? null : id3v1.Track.ToString()));
                tags.Add(new KeyValuePair<string, string>("GENRE", id3v1.FirstGenre == null ? null : TagLib.Genres.AudioToIndex(id3v1.FirstGenre).ToString()));
            }

            var xiph = file.GetTag(TagLib.TagTypes.Xiph) as TagLib.Ogg.XiphComment;
            if (xiph != null)
            {
                foreach (string field in xiph)
                {
                    tags.Add(new KeyValuePair<string, string>(field, string.Join("/", xiph.GetField(field))));
                }
            }

            return tags.Where(tag => !string.IsNullOrEmpty(tag.Value)).ToList();
        }

        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            if (sound == null || sound.IsReleased)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            channel = new Channel(sound.LengthMs, paused);
            return RESULT.OK;
        }
    }

    public class Sound
    {
        private readonly SOUND_TYPE _type;
        private readonly List<KeyValuePair<string, string>> _tags;
        private readonly List<IntPtr> _tagData = new List<IntPtr>();

        internal Sound(SOUND_TYPE type, uint lengthMs, List<KeyValuePair<string, string>> tags)
        {
            _type = type;
            LengthMs = lengthMs;
            _tags = tags;
        }

        internal uint LengthMs { get; private set; }

        internal bool IsReleased { get; private set; }

        public RESULT getFormat(ref SOUND_TYPE type, ref SOUND_FORMAT format, ref int channels, ref int bits)
        {
            // Format, channels and bits are fixed here whatever the file; FMOD reports those of
            // the stream.
            type = _type;
            format = SOUND_FORMAT.PCM16;
            channels = 2;
            bits = 16;
            return RESULT.OK;
        }

        public RESULT getLength(ref uint length, TIMEUNIT lengthtype)
        {
            // The time unit is ignored here and the length is always in milliseconds; FMOD
            // converts it to the unit asked for.
            length = LengthMs;
            return RESULT.OK;
        }

        public RESULT getTag(string name, int index, ref TAG tag)
        {
            var type = _type == SOUND_TYPE.MPEG ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var found = _tags.Where(t => string.Equals(t.Key, name, type)).Skip(Math.Max(index, 0)).ToList();
            if (IsReleased || found.Count == 0)
            {
                return RESULT.ERR_TAGNOTFOUND;
            }

            // The text stays valid until the sound is released, as FMOD's does.
            var bytes = Encoding.UTF8.GetBytes(found[0].Value + "\0");
            var data = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, data, bytes.Length);
            _tagData.Add(data);

            tag.type = _type == SOUND_TYPE.MPEG ? (name.Length == 4 ? TAGTYPE.ID3V2 : TAGTYPE.ID3V1) : TAGTYPE.VORBISCOMMENT;
            tag.datatype = TAGDATATYPE.STRING_UTF8;
            tag.name = found[0].Key;
            tag.data = data;
            tag.datalen = (uint)(bytes.Length - 1);
            tag.updated = false;
            return RESULT.OK;
        }

        public RESULT release()
        {
            IsReleased = true;
            _tagData.ForEach(Marshal.FreeHGlobal);
            _tagData.Clear();
            return RESULT.OK;
        }
    }

    public class Channel
    {
        private readonly uint _lengthMs;
        private readonly Stopwatch _clock = new Stopwatch();
        private uint _startMs;
        private bool _paused;
        private bool _stopped;

        internal Channel(uint lengthMs, bool paused)
        {
            _lengthMs = lengthMs;
            _paused = paused;
            if (!paused)
            {
                _clock.Start();
            }
        }

        private uint PositionMs
        {
            get { return (uint)Math.Min(_lengthMs, _startMs + _clock.ElapsedMilliseconds); }
        }

        // A channel that has reached the end of its sound stops playing.
        private bool Ended
        {
            get { return _stopped || PositionMs >= _lengthMs; }
        }

        public RESULT isPlaying(ref bool isplaying)
        {
            isplaying = !Ended;
            return RESULT.OK;
        }

        public RESULT getPaused(ref bool paused)
        {
            paused = _paused && !Ended;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (_stopped)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            _paused = paused;
            if (paused)
            {
                _clock.Stop();
            }
            else
            {
                _clock.Start();
            }

            return RESULT.OK;
        }

        public RESULT getPosition(ref uint position, TIMEUNIT postype)
        {
            position = _stopped ? 0 : PositionMs;
            return RESULT.OK;
        }

        public RESULT setPosition(uint position, TIMEUNIT postype)
        {
            if (_stopped)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            _startMs = Math.Min(position, _lengthMs);
            _clock.Reset();
            if (!_paused)
            {
                _clock.Start();
            }

            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            // The volume is ignored here; in FMOD it sets the channel's volume.
            return _stopped ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        // As in FMOD, a channel that has ended or been stopped is no longer a valid handle.
        public RESULT stop()
        {
            var result = Ended ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
            _stopped = true;
            _clock.Stop();
            return result;
        }
    }
}
