/*
 * Slides the new control in from the main panel's right edge, pushing the old control left so it
 * stays flush against the new one.
 */
using System.Windows.Controls;

namespace FrontDisplay
{
    class MoveLeftAnimation : IAnimation
    {
        public void Initialize(Control control)
        {
            control.SetValue(Canvas.LeftProperty, Global.MainPanel.ActualWidth);
        }

        public bool NextStep(Control oldControl, Control newControl)
        {
            double left = (double)newControl.GetValue(Canvas.LeftProperty);
            // Each call moves left by the new control's width scaled by Animation.AnimationStep,
            // clamped so it never passes zero.
            left -= newControl.Width * Animation.AnimationStep;
            if (left <= 0) left = 0;

            oldControl.SetValue(Canvas.LeftProperty, left - oldControl.Width);
            newControl.SetValue(Canvas.LeftProperty, left);

            // True means more steps are needed; false once the new control sits at the left edge.
            return left > 0;
        }
    }
}
