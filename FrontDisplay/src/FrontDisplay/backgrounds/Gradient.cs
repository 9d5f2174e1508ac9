/*
 * Paints the background as a vertical three-stop gradient from the current theme's bottom, middle
 * and top colors. The brush is created once; UpdateColors changes its stop colors in place, so
 * anything already using Brush shows the new colors.
 */
using System.Windows;
using System.Windows.Media;

namespace FrontDisplay
{
    /// <summary>
    /// Gradient background.
    /// </summary>
    public class Gradient : IBackground
    {
        private readonly LinearGradientBrush _brush;

        public Gradient()
        {
            // Running from (0,1) to (0,0) puts offset 0 at the bottom edge and offset 1 at the
            // top.
            _brush = new LinearGradientBrush
            {
                StartPoint = new Point(0.0, 1.0),
                EndPoint = new Point(0.0, 0.0)
            };

            // The stops are added in the order bottom, middle, top, and UpdateColors depends on
            // indexes 0, 1 and 2 matching that order.
            _brush.GradientStops.Add(new GradientStop(ThemeManager.Current.BackgroundBottom, 0.0));
            _brush.GradientStops.Add(new GradientStop(ThemeManager.Current.Background, 0.5));
            _brush.GradientStops.Add(new GradientStop(ThemeManager.Current.BackgroundTop, 1.0));
        }

        public string Name
        {
            get
            {
                return "Gradient";
            }
        }

        /// <summary>
        /// Background brush.
        /// </summary>
        public Brush Brush
        {
            get
            {
                return _brush;
            }
        }

        /// <summary>
        /// Update background brush colors from current color theme.
        /// </summary>
        public void UpdateColors()
        {
            // The colors are taken from ThemeManager's brushes here, not from ThemeManager.Current
            // as in the constructor.
            _brush.GradientStops[0].Color = ThemeManager.BackgroundBottom.Color;
            _brush.GradientStops[1].Color = ThemeManager.Background.Color;
            _brush.GradientStops[2].Color = ThemeManager.BackgroundTop.Color;
        }
    }
}
