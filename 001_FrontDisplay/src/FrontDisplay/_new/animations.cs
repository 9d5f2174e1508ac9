using System.Windows.Controls;

namespace FrontDisplay
{
    class MoveRightAnimation : IAnimation
    {
        public void Initialize(Control control)
        {
            control.SetValue(Canvas.LeftProperty, -control.Width);
        }

        public bool NextStep(Control oldControl, Control newControl)
        {
            var left = (double) newControl.GetValue(Canvas.LeftProperty);
            left += newControl.Width*Animation.AnimationStep;
            if (left >= 0)
            {
                left = 0;
            }
            oldControl.SetValue(Canvas.LeftProperty, left + newControl.Width);
            newControl.SetValue(Canvas.LeftProperty, left);
            return left < 0;
        }
    }

    class FadeoutAnimation : IAnimation
    {
        public void Initialize(Control control)
        {
            control.Opacity = 0;
        }

        public bool NextStep(Control oldControl, Control newControl)
        {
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
