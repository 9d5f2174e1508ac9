/*
 * Song tags to look up or search by; Any has no single field, so GetSongTag returns null for it.
 */
namespace MPlayer.Common
{
    public enum TagItem
    {
        Any,
        Artist,
        Album,
        Title,
        Track,
        Genre,
        Date,
        Composer,
        FileName
    }
}
