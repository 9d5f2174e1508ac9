/*
 * Extends the WPF color animation so it raises ColorChanged whenever a clock it creates reports a
 * current-time invalidation, letting listeners react each time the animated color advances. Each
 * allocated clock gets its own subscription.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace FrontDisplay
{
    class ColorAnimationEx : ColorAnimation
    {
        public event EventHandler ColorChanged;

        public ColorAnimationEx()
        {
        }

        public ColorAnimationEx(System.Windows.Media.Color color, Duration duration) : base(color, duration)
        {
        }

        protected override System.Windows.Media.Animation.Clock AllocateClock()
        {
            var clock = base.AllocateClock();
            clock.CurrentTimeInvalidated += ClockCurrentTimeInvalidated;
            return clock;
        }

        void ClockCurrentTimeInvalidated(object sender, EventArgs e)
        {
            var handler = ColorChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
