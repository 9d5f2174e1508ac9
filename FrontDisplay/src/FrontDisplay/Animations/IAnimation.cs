/*
 * Contract for a stepwise transition between an outgoing and an incoming control.
 */
using System.Windows.Controls;

namespace FrontDisplay
{
    public interface IAnimation
    {
        void Initialize(Control control);

        bool NextStep(Control oldControl, Control newControl);
    }
}
