using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FrontDisplay.Controls
{
    /// <summary>
    /// A drop-down list of the named colors, each with its swatch.
    /// </summary>
    public class ComboColorPicker : ComboBox
    {
        public ComboColorPicker()
        {
            // Every public static Colors property becomes an item whose Tag holds the Color used
            // for lookup.
            foreach (var property in typeof(Colors).GetProperties())
            {
                AddColor((Color)property.GetValue(null, null), property.Name);
            }
        }

        public Color SelectedColor
        {
            // With nothing selected, Black is reported.
            get { return SelectedItem == null ? Colors.Black : (Color)((ComboBoxItem)SelectedItem).Tag; }
            set
            {
                // Several names share one value, e.g. Aqua and Cyan, so the first listed wins; an
                // unknown color is appended under its hex text and selected.
                SelectedItem = Items.Cast<ComboBoxItem>().FirstOrDefault(item => (Color)item.Tag == value)
                    ?? AddColor(value, value.ToString());
            }
        }

        private ComboBoxItem AddColor(Color color, string name)
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(new Rectangle { Width = 16, Height = 16, Margin = new System.Windows.Thickness(0, 0, 5, 0), Fill = new SolidColorBrush(color) });
            content.Children.Add(new TextBlock { Text = name });
            var item = new ComboBoxItem { Content = content, Tag = color };
            Items.Add(item);
            return item;
        }
    }
}
