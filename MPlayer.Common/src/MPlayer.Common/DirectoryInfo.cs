/*
 * Holds a collection of songs and a collection of directory names, both starting as empty lists so
 * neither is null unless a caller sets it so.
 */
using System.Collections.Generic;

namespace MPlayer.Common
{
    public class DirectoryInfo
    {
        public ICollection<ISong> Songs { get; set; }

        public ICollection<string> Directories { get; set; }

        public DirectoryInfo()
        {
            Songs = new List<ISong>();
            Directories = new List<string>();
        }
    }
}
