/*
 * Draws a single line of text with an outline. OnRender paints the text in the Stroke brush four
 * times, shifted to each corner of a square whose side is twice StrokeThickness, then paints it
 * once more in Foreground at the centre of that square. Every registered property shares one
 * change callback that rebuilds a highlight geometry of the text, and that geometry's bounds set
 * both Width and the size returned by MeasureOverride. Layout therefore depends on CreateText
 * having run after the latest property change, while drawing reads the properties afresh on each
 * render.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FrontDisplay.Controls
{
    public class OutlineTextBlock : System.Windows.FrameworkElement
    {
        /// <summary>
        /// Holds the text bounds last measured by CreateText; it stays null until a property change
        /// first triggers that method, and until then Size reports 0×0.
        /// </summary>
        private Geometry _textHighLightGeometry;

        //статик конструкторо
        #region

        public static readonly DependencyProperty FontStyleProperty
            = DependencyProperty.Register("FontStyle",
                                          typeof(FontStyle),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata(FontStyles.Normal,
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));

        public static readonly DependencyProperty FontWeightProperty
        = DependencyProperty.Register("FontWeight",
                                          typeof(FontWeight),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata(FontWeights.Normal,
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));

        public static readonly DependencyProperty FontStretchProperty
        = DependencyProperty.Register("FontStretch",
                                          typeof(FontStretch),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata(FontStretches.Normal,
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));

        /// <summary>
        /// These defaults apply when nothing is set on the control itself; the properties are
        /// registered on this class alone, so unlike TextBlock's font properties they do not
        /// inherit values from parent elements.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty
        = DependencyProperty.Register("FontFamily",
                                          typeof(FontFamily),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata(new FontFamily("Tahoma"),
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));

        public static readonly DependencyProperty FontSizeProperty
        = DependencyProperty.Register("FontSize",
                                          typeof(double),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata(48.0,
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));

        public static readonly DependencyProperty StrokeProperty
                 = DependencyProperty.Register("Stroke",
                                          typeof(Brush),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Gray),
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));

        /// <summary>
        /// The property is stored as ushort, so SetValue must be given a ushort; a boxed int fails
        /// the property's type check.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty
                 = DependencyProperty.Register("StrokeThickness",
                                          typeof(ushort),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata((ushort)1,
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));

        /// <summary>
        /// A text change reaches CreateText through the shared callback, which resizes the control
        /// to the new text width.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                 DependencyProperty.Register("Text",
                                          typeof(string),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata(string.Empty,
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));

        public static readonly DependencyProperty ForegroundProperty =
           DependencyProperty.Register("Foreground",
                                    typeof(Brush),
                                    typeof(OutlineTextBlock),
                                    new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black),
                                                                  FrameworkPropertyMetadataOptions.AffectsRender,
                                                                  OnOutlineTextInvalidated));

        public static readonly DependencyProperty PaddingProperty =
                 DependencyProperty.Register("Padding",
                                          typeof(Thickness),
                                          typeof(OutlineTextBlock),
                                          new FrameworkPropertyMetadata(new Thickness(0.0),
                                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        OnOutlineTextInvalidated));
        #endregion

        #region

        /// <summary>
        /// Shared change handler for every property above; it only recomputes the geometry and
        /// Width, while the AffectsRender flag on each registration schedules the redraw. WPF calls
        /// it only when an effective value changes, so default values never reach it.
        /// </summary>
        private static void OnOutlineTextInvalidated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutlineTextBlock outlineTextCtl = (OutlineTextBlock)d;
            outlineTextCtl.CreateText();
        }

        #endregion

        #region

        /// <summary>
        /// The text is built with Stroke as its brush for the outline passes, then the brush on the
        /// same FormattedText is swapped for the final Foreground pass, so all five passes share
        /// one text layout.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Create the formatted text based on the properties set.
            var formattedText = new FormattedText(
            this.Text,
            CultureInfo.GetCultureInfo("en-us"),
            FlowDirection.LeftToRight,
            new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
            this.FontSize,
            this.Stroke
            );
            // Worked example: StrokeThickness 1 puts the stroke copies at (0,0), (0,2), (2,0) and
            // (2,2) and the fill at (1,1), so the outline shows one pixel beyond the fill along
            // both diagonals.
            double thickness = this.StrokeThickness;
            drawingContext.DrawText(formattedText, new Point(0, 0));
            drawingContext.DrawText(formattedText, new Point(0, 2 * thickness));
            drawingContext.DrawText(formattedText, new Point(2 * thickness, 0));
            drawingContext.DrawText(formattedText, new Point(2 * thickness, 2 * thickness));

            // The fill is drawn last so it covers the inner parts of the four stroke copies,
            // leaving only their edges visible as the outline.
            formattedText.SetForegroundBrush(this.Foreground);
            drawingContext.DrawText(formattedText, new Point(thickness, thickness));
        }

        /// <summary>
        /// Uses the same typeface, size, culture and direction as OnRender, so the measured bounds
        /// describe the text that OnRender draws.
        /// </summary>
        public void CreateText()
        {
            // Create the formatted text based on the properties set.
                var formattedText = new FormattedText(this.Text,
                                                      CultureInfo.GetCultureInfo("en-us"),
                                                      FlowDirection.LeftToRight,
                                                      new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                                                      this.FontSize,
                                                       Brushes.Black);// Используется только для получения геометрии - поэтому любой цвет

            // The highlight geometry covers the lines' bounding boxes rather than the glyph
            // shapes, so its Bounds give the laid-out text width and line height.
            _textHighLightGeometry = formattedText.BuildHighlightGeometry(new Point(0, 0));

            // Setting Width here fixes the element's layout width to the text width; the height
            // comes from the Size that MeasureOverride returns.
            Width = this.Size.Width;
        }

        #endregion

        #region

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public ushort StrokeThickness
        {
            get { return (ushort)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            // Null becomes empty because FormattedText rejects a null string; SetValue calls and
            // bindings bypass this setter.
            set { SetValue(TextProperty, value ?? string.Empty); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        /// <summary>
        /// Ignores availableSize and reports the cached text bounds, so a parent offering less
        /// space still gets the full text size; it also requests a redraw on each measure pass.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            this.InvalidateVisual();
            return Size;
        }

        /// <summary>
        /// Gives the width and height of the last built highlight geometry, i.e. the laid-out text
        /// width and its line height at FontSize, or 0×0 when no geometry exists.
        /// </summary>
        public Size Size
        {
            get
            {
                if (_textHighLightGeometry != null)
                    return _textHighLightGeometry.Bounds.Size;
                else
                    return default(Size);
            }
        }
        #endregion

    }
}
