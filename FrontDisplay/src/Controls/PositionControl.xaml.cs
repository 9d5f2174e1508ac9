using System;
using MPlayer.Common;

namespace FrontDisplay.Controls
{
    /// <summary>
    /// The position of the playing song: a bar and the times.
    /// </summary>
    public partial class PositionControl
    {
        private double _position;
        private double _duration;

        public PositionControl()
        {
            InitializeComponent();
            SizeChanged += delegate { UpdateBar(); };
        }

        /// <summary>
        /// Position in seconds.
        /// </summary>
        public double Position
        {
            get { return _position; }
            set
            {
                _position = value;
                PositionText.Text = TimeSpan.FromSeconds(value).Formatted();
                UpdateBar();
            }
        }

        /// <summary>
        /// Length of the song in seconds.
        /// </summary>
        public double Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                // A zero or negative length clears the text rather than showing a zero time.
                DurationText.Text = value > 0 ? TimeSpan.FromSeconds(value).Formatted() : null;
                UpdateBar();
            }
        }

        public void ClearTime()
        {
            // Only the position is reset; the duration and its text stay.
            _position = 0;
            PositionText.Text = null;
            UpdateBar();
        }

        private void UpdateBar()
        {
            // The bar spans the control width less 20, scaled by position over duration and capped
            // at full. For example, width 220 at 30 s of 60 s gives 100. A non-positive duration
            // or width gives an empty bar.
            var width = ActualWidth - 20;
            PositionBarFill.Width = _duration > 0 && width > 0 ? width * Math.Min(_position / _duration, 1) : 0;
        }
    }
}
