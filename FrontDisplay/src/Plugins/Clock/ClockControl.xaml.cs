/*
 * Shows the current hour and minute in two-digit 24-hour form, set once when the control is
 * constructed; e.g. 09:05 puts 09 in HourLabel and 05 in MinuteLabel.
 */
using System;
using System.Windows.Controls;
using FrontDisplay.Controls;
using System.Windows.Threading;

namespace FrontDisplay.Clock
{
    /// <summary>
    /// Interaction logic for ClockControl.xaml
    /// </summary>
    public partial class ClockControl : UserControl
    {
        public ClockControl()
        {
            InitializeComponent();
            MinuteLabel.Text = DateTime.Now.ToString("mm");
            HourLabel.Text = DateTime.Now.ToString("HH");
        }
    }
}
