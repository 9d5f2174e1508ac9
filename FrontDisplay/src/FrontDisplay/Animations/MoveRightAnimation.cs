/*
 * Slides a new control in from the left while pushing the old one right. Initialize parks the new
 * control one width off-canvas, and each NextStep advances it until Left clamps at 0.
 */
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
            // Returns true while more steps remain; e.g. width 400 and step 0.25 give -300, -200,
            // -100, then 0, which returns false.
            return left < 0;
        }
    }
}
