/*
 * A slide transition: the incoming page rises from one page height below, while the old page moves
 * up with its bottom edge kept on the new page's top.
 */
using System.Windows.Controls;

namespace FrontDisplay
{
    internal class MoveUpAnimation : IAnimation
    {
        #region IAnimation Members

        public void Initialize(Control control)
        {
            control.SetValue(Canvas.TopProperty, control.Height);
        }

        public bool NextStep(Control oldControl, Control newControl)
        {
            double top = (double)newControl.GetValue(Canvas.TopProperty);
            top -= Animation.AnimationStep * newControl.Height;
            if (top <= 0)
            {
                top = 0;
            }
            oldControl.SetValue(Canvas.TopProperty, top - oldControl.Height);
            newControl.SetValue(Canvas.TopProperty, top);
            // Returns false on the tick that reaches 0, which ends the transition.
            return (top > 0);
        }

        #endregion
    }
}
