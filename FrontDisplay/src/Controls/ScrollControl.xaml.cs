/*
 * Shows a row of child elements inside a horizontal scroll viewer, one page of ControlsPerPage
 * items at a time, and slides it one item per step. A step starts in ScrollToPrevItem or
 * ScrollToNextItem, which set the direction and start the animation timer. ScrollTimerTick then
 * moves the viewer a fraction of an item width on each tick until a whole width is covered, and
 * updates CurrentItem. In circular mode, the child at one end is first moved to the other end so
 * there is always an item to slide to. An optional auto-scroll timer calls the same step methods
 * at a fixed interval.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace FrontDisplay.Controls
{
    /// <summary>
    /// Interaction logic for ScrollControl.xaml
    /// </summary>
    public partial class ScrollControl
    {
        //  items
        private readonly DispatcherTimer _animationTimer;
        /// <summary>
        /// Index of the leftmost visible child; when no slide is running, the viewer sits at
        /// CurrentItem * ControlWidth.
        /// </summary>
        private int _currentItem;
        /// <summary>
        /// Pixels covered by the slide in progress: positive when moving right, negative when
        /// moving left, back to 0 once a slide completes.
        /// </summary>
        private double _offset;
        /// <summary>
        /// Direction of the slide in progress, read on every animation tick.
        /// </summary>
        private bool _isMoveLeft;

        private int CurrentItem
        {
            get
            {
                return _currentItem;
            }
            set
            {
                // The value is clamped to 0..max(0, Count - ControlsPerPage), and the buttons are
                // refreshed on every assignment; with 5 children and 2 per page, setting 7 gives 3
                // and setting -1 gives 0.
                _currentItem = value;
                if (_currentItem <= 0)
                {
                    _currentItem = 0;
                }
                if (_currentItem >= ContentPanel.Children.Count - ControlsPerPage)
                {
                    _currentItem = Math.Max(0, ContentPanel.Children.Count - ControlsPerPage);
                }
                UpdateNavigationButtons();
            }
        }

        private double ControlWidth { get; set; }

        /// <summary>
        /// Number of items per page.
        /// </summary>
        public int ControlsPerPage
        {
            get
            {
                return _controlPerPage;
            }
            set
            {
                _controlPerPage = value;
                // Zero or negative counts become 1, so the division below never divides by zero.
                if (_controlPerPage <= 0)
                {
                    _controlPerPage = 1;
                }
                // Items share an 800-unit row, so 2 per page gives 400 each; only items added
                // after this point get the new width, because Add sets Width once.
                ControlWidth = 800.0 / _controlPerPage;
            }
        }

        /// <summary>
        /// Enable automatic scrolling i.e. scrolling to next page (not single item but page) after timer interval.
        /// </summary>
        public bool IsAutoScroll { get; set; }

        /// <summary>
        /// Change positions of pages (single items) in circle way i.e. last page left moves to first possition and vice versa.
        /// </summary>
        public bool IsCircularScroll { get; set; }

        /// <summary>
        /// Interval in seconds when page be scrolled.
        /// </summary>
        public int AutoScrollInterval
        {
            get
            {
                return _autoScrollInterval;
            }
            set
            {
                _autoScrollInterval = value;
            }
        }

        /// <summary>
        /// Created on the first Loaded event, so it stays null until the control has been loaded
        /// once.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _autoscrollTimer;
        private LinearGradientBrush _opacityGradientBrush;

        /// <summary>
        /// Interval in seconds when page be scrolled.
        /// </summary>
        private int _autoScrollInterval = 3;

        //  helper variables
        private int _controlPerPage;

        public ScrollControl()
        {
            ControlsPerPage = 2;

            InitializeComponent();
            // Horizontal mask that fades content in over the left 1%–9% of the width and out over
            // the right 91%–99%, so items appear to slide in and out of view.
            _opacityGradientBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0.0, 0.0),
                EndPoint = new Point(1.0, 0.0),
                GradientStops = new GradientStopCollection
                {
                    new 
                        GradientStop(Colors.Transparent, 0.01), 
                        new GradientStop(Colors.Black, 0.09),
                        new 
                        GradientStop(Colors.Black, 0.91), 
                        new GradientStop(Colors.Transparent, 0.99)
                }
            };

            // Drives a single one-item slide; ScrollTimerTick stops it again once a full item
            // width has been covered.
            _animationTimer = new DispatcherTimer();
            _animationTimer.Tick += ScrollTimerTick;
            _animationTimer.Interval = TimeSpan.FromMilliseconds(Animation.TimerInterval);

            Loaded += ControlLoaded;
            Unloaded += ControlUnloaded;
            UpdateNavigationButtons();
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            // The timer is built only once and keeps the interval that AutoScrollInterval had at
            // that moment; later loads reuse it.
            if (_autoscrollTimer == null)
            {
                _autoscrollTimer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(AutoScrollInterval)
                };
                _autoscrollTimer.Tick += AutoScrollTimerTick;
            }

            if (IsAutoScroll)
            {
                _autoscrollTimer.Start();
            }

        }

        private void AutoScrollTimerTick(object sender, EventArgs e)
        {
            // While there are still items to the right, or in circular mode, auto-scroll moves one
            // item forward; otherwise it jumps straight back to the first item.
            if (IsCircularScroll || CurrentItem < ContentPanel.Children.Count - ControlsPerPage)
            {
                ScrollToNextItem();
            }
            else
            {
                ScrollToLeftEnd();
            }
        }

        private void ControlUnloaded(object sender, RoutedEventArgs e)
        {
            if (_autoscrollTimer != null)
            {
                // Stopping here, and starting again in ControlLoaded, means auto-scroll only runs
                // while the control is in the visual tree.
                _autoscrollTimer.Stop();
            }
        }

        private void UpdateNavigationButtons()
        {
            // When every item fits on one page, both buttons are collapsed and take no layout
            // space.
            if (ContentPanel.Children.Count <= ControlsPerPage)
            {
                LeftButton.Visibility = Visibility.Collapsed;
                RightButton.Visibility = Visibility.Collapsed;
                return;
            }

            if (IsCircularScroll)
            {
                LeftButton.Visibility = Visibility.Visible;
                RightButton.Visibility = Visibility.Visible;
                return;
            }

            // At either end the button is Hidden rather than Collapsed, so it keeps its layout
            // space and the content does not shift.
            LeftButton.Visibility = CurrentItem == 0 ? Visibility.Hidden : Visibility.Visible;
            RightButton.Visibility = CurrentItem == ContentPanel.Children.Count - ControlsPerPage ? Visibility.Hidden : Visibility.Visible;
        }

        private void ScrollTimerTick(object sender, EventArgs e)
        {
            if (_isMoveLeft)
            {
                // Each tick covers ControlWidth * Animation.AnimationStep pixels, so one slide
                // takes about 1 / AnimationStep ticks; crossing a full width completes the item
                // change and stops the timer.
                _offset -= ControlWidth * Animation.AnimationStep;
                if (_offset <= -ControlWidth)
                {
                    CurrentItem -= 1;
                    _offset = 0;
                    _animationTimer.Stop();
                }
            }
            else
            {
                _offset += ControlWidth * Animation.AnimationStep;
                if (_offset >= ControlWidth)
                {
                    CurrentItem += 1;
                    _offset = 0;
                    _animationTimer.Stop();
                }
            }

            // During a slide the viewer sits between two item positions, for example item 1 at
            // width 400 with offset 120 gives 520; after the final tick the offset is 0 and the
            // viewer lands exactly on the new item.
            ScrollPanel.ScrollToHorizontalOffset(CurrentItem * ControlWidth + _offset);

            // Restarting the auto-scroll timer on every animation tick makes its interval count
            // from the last movement, so automatic and manual steps do not overlap.
            if (IsAutoScroll)
            {
                _autoscrollTimer.Stop();
                _autoscrollTimer.Start();
            }
        }

        private void LeftButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ScrollToPrevItem();
            // Marking the event handled keeps the click from reaching parent elements.
            e.Handled = true;
        }

        private void RightButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ScrollToNextItem();
            e.Handled = true;
        }

        private void ScrollToPrevItem()
        {
            // Clicks that arrive during a running slide are ignored, which keeps _offset and
            // CurrentItem consistent.
            if (_animationTimer.IsEnabled) return;
            if (ContentPanel.Children.Count <= 1) return;

            if (CurrentItem == 0)
            {
                if (!IsCircularScroll) return;

                // With children A B C D and A B showing at item 0, D is moved to the front to give
                // D A B C; the viewer jumps one width so A B stay on screen at item 1, and the
                // slide then moves left to show D A.
                var ele = ContentPanel.Children[ContentPanel.Children.Count - 1];
                ContentPanel.Children.Remove(ele);
                ContentPanel.Children.Insert(0, ele);
                ScrollPanel.ScrollToHorizontalOffset(ControlWidth);
                CurrentItem += 1;
            }

            _isMoveLeft = true;
            _offset = 0;
            _animationTimer.Start();
        }

        private void ScrollToNextItem()
        {
            if (_animationTimer.IsEnabled) return;
            if (ContentPanel.Children.Count <= 1) return;

            if (CurrentItem >= ContentPanel.Children.Count - ControlsPerPage)
            {
                if (!IsCircularScroll) return;

                // With A B C D and C D showing at item 2, A is moved to the end to give B C D A;
                // item 1 with the matching offset still shows C D, and the slide then moves right
                // to show D A.
                var ele = ContentPanel.Children[0];
                ContentPanel.Children.Remove(ele);
                ContentPanel.Children.Add(ele);
                CurrentItem -= 1;
                ScrollPanel.ScrollToHorizontalOffset(CurrentItem * ControlWidth);
            }
            _isMoveLeft = false;
            _offset = 0;
            _animationTimer.Start();
        }

        /// <summary>
        /// Add an item into scroll area.
        /// </summary>
        /// <param name="element">The item to add.</param>
        public void Add(System.Windows.FrameworkElement element)
        {
            // Width is fixed from ControlWidth at the moment of adding.
            element.Width = ControlWidth;
            ContentPanel.Children.Add(element);
            UpdateNavigationButtons();

            // The edge fade is applied only once, the first time the row holds at least a full
            // page of items.
            if (ScrollPanel.OpacityMask == null && ContentPanel.Children.Count >= ControlsPerPage)
            {
                ScrollPanel.OpacityMask = _opacityGradientBrush;
            }
        }

        /// <summary>
        /// Clear all items.
        /// </summary>
        public void Clear()
        {
            // Only the children are removed; CurrentItem, the buttons and the opacity mask stay as
            // they are until the next Add or scroll.
            ContentPanel.Children.Clear();
        }

        /// <summary>
        /// Skip to first page.
        /// </summary>
        public void ScrollToLeftEnd()
        {
            // Assigning 0 goes through the CurrentItem setter, which also refreshes the navigation
            // buttons.
            ScrollPanel.ScrollToLeftEnd();
            CurrentItem = 0;
        }
    }
}
