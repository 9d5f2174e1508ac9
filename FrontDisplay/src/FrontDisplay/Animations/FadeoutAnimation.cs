using System.Windows.Controls;

namespace FrontDisplay
{
    class FadeoutAnimation : IAnimation
    {
        public void Initialize(Control control)
        {
            control.Opacity = 0;
        }

        public bool NextStep(Control oldControl, Control newControl)
        {
            // Initialize hides the new page. Each tick then moves AnimationStep of opacity from
            // the old page to the new, ending when the old one reaches 0, which takes 25 ticks
            // from full opacity.
            double opacity = oldControl.Opacity - Animation.AnimationStep;
            if (opacity <= 0)
            {
                opacity = 0;
            }
            oldControl.Opacity = opacity;
            newControl.Opacity = 1 - opacity;
            return opacity > 0;
        }
    }
}
