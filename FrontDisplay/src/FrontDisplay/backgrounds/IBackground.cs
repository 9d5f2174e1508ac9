using System.Windows.Media;

namespace FrontDisplay
{
    public interface IBackground
    {
        string Name { get; }

        /// <summary>
        /// Typed as the base WPF Brush, so any brush kind can serve.
        /// </summary>
        Brush Brush { get; }

        void UpdateColors();
    }
}
