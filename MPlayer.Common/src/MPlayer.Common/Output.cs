/*
 * Identifies one audio output by number and name.
 */
namespace MPlayer.Common
{
    public class Output
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
