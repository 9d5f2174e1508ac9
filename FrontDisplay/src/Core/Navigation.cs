/*
 * Switches the page shown in Global.MainPanel with a timed animation. The current page sits at
 * child index 0 and the incoming page is added at index 1. A shared DispatcherTimer calls the
 * current IAnimation's NextStep on each tick until it returns false, and then the old page is
 * removed. A dictionary records, for each page navigated to, the page it replaced, and
 * NavigateBack uses that record.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;

namespace FrontDisplay
{
    public static class Navigation
    {
        private static DispatcherTimer _timer;

        private static IAnimation _animation;

        public static void Navigate(Control control)
        {
            Navigate(control, Animation.Fadeout);
        }

        public static void Navigate(Control control, IAnimation animation)
        {
            Navigate(control, animation, true);
        }

        private static void Navigate(Control control, IAnimation animation, bool useHistory)
        {
            // a transition still running ends at once, and this one starts from its page
            while (_timer != null && _timer.IsEnabled && Global.MainPanel.Children.Count > 1)
                TimerTick(_timer, System.EventArgs.Empty);
            // Navigating to the page already on the panel does nothing.
            if (Global.MainPanel.Children.Contains(control))
                return;
            ThemeManager.UpdateControlBackground(control);
            ThemeManager.UpdateControlForeground(control);

            if (useHistory)
            {
                // Children[0] is the page being left, so the panel must hold at least one child
                // here; a repeat visit overwrites the back target with the latest page.
                if (_history.ContainsKey(control))
                {
                    _history[control] = Global.MainPanel.Children[0];
                }
                else
                {
                    _history.Add(control, Global.MainPanel.Children[0]);
                }
            }

            // The timer is created once and shared by all transitions.
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += TimerTick;
                _timer.Interval = System.TimeSpan.FromMilliseconds(Animation.TimerInterval); //0,02 секунду - стандартный кадр в анимации
            }
            if (!_timer.IsEnabled)
            {
                _animation = animation;
                Global.MainPanel.Children.Add(control);
                _animation.Initialize(control);
                _timer.Start();
            }
        }

        private static Dictionary<UIElement, UIElement> _history = new Dictionary<UIElement, UIElement>();

        public static void NavigateBack(this Control control)
        {
            NavigateBack(control, Animation.Fadeout);
        }

        public static void NavigateBack(this Control control, IAnimation animation)
        {
            if (_history.ContainsKey(control))
            {
                // No history is recorded on the way back, so the target page's own entry keeps
                // pointing where it did; a control with no entry makes this call do nothing.
                Navigate((Control)_history[control], animation, false);
            }
        }

        private static void TimerTick(object sender, System.EventArgs e)
        {
            if (Global.MainPanel.Children.Count > 1)
            {
                Control oldControl = (Control)Global.MainPanel.Children[0];
                Control newControl = (Control)Global.MainPanel.Children[1];
                if (!_animation.NextStep(oldControl, newControl))
                {
                    _timer.Stop();
                    // The removed page is reset to full opacity at the canvas origin so it shows
                    // correctly if navigated to again, since animations leave it faded or moved.
                    Global.MainPanel.Children.Remove(oldControl);
                    oldControl.Opacity = 1;
                    oldControl.SetValue(Canvas.LeftProperty, (double)0);
                    oldControl.SetValue(Canvas.TopProperty, (double)0);
                }
            }
        }
    }
}
