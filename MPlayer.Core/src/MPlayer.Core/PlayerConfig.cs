/*
 * User-scoped application settings that carry the player's state, song index, position, volume and
 * output driver between runs; MusicPlayer reads them in Connect and writes them in Dispose.
 */
using System.Configuration;

namespace MPlayer.Core
{
    using Common;

    internal sealed class PlayerConfig : ApplicationSettingsBase
    {
        public PlayerConfig()
        {
            // CallUpgrade defaults to true, so a fresh settings store pulls in values saved by a
            // previous application version once, then clears the flag and saves.
            if (CallUpgrade)
            {
                Upgrade();
                CallUpgrade = false;
                Save();
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("true")]
        public bool CallUpgrade
        {
            get { return (bool)this["CallUpgrade"]; }
            set { this["CallUpgrade"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Stopped")]
        public PlayerState State
        {
            get { return (PlayerState)this["State"]; }
            set { this["State"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int CurrentSong
        {
            get { return (int)this["CurrentSong"]; }
            set { this["CurrentSong"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int CurrentPos
        {
            // Whole seconds, as taken from FmodPlayer.Position.
            get { return (int)this["CurrentPos"]; }
            set { this["CurrentPos"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("75")]
        public int Volume
        {
            get { return (int)this["Volume"]; }
            set { this["Volume"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DriverId
        {
            // May hold -1 after a failed driver selection; FmodPlayer maps out-of-range ids to 0.
            get { return (int)this["DriverId"]; }
            set { this["DriverId"] = value; }
        }
    }
}
