/*
 * A settings editor for one hotkey: four modifier check boxes plus a combo box listing every value
 * of the WPF Key enumeration. Reading Value builds a new HotkeyInfo from the boxes, and writing
 * Value goes through Initialize, which copies each field back into them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FrontDisplay.Controls
{
    public partial class HotkeyControl
    {
        public HotkeyControl()
        {
            InitializeComponent();
            // The items are the boxed Key values themselves, so the getter can unbox SelectedItem
            // straight to Key.
            foreach (Key value in System.Enum.GetValues(typeof(Key)))
            {
                this.KeyComboBox.Items.Add(value);
            }
        }

        public HotkeyInfo Value
        {
            get {
                return new HotkeyInfo()
                {
                    Win = WinCheckBox.IsChecked.Value,
                    Ctrl = CtrlCheckBox.IsChecked.Value,
                    Alt = AltCheckBox.IsChecked.Value,
                    Shift = ShiftCheckBox.IsChecked.Value,
                    Key = (Key)KeyComboBox.SelectedItem
                };
            }
            set
            {
                Initialize(value);
            }
        }

        public void Initialize(HotkeyInfo hotkeyInfo)
        {
            WinCheckBox.IsChecked = hotkeyInfo.Win;
            CtrlCheckBox.IsChecked = hotkeyInfo.Ctrl;
            AltCheckBox.IsChecked = hotkeyInfo.Alt;
            ShiftCheckBox.IsChecked = hotkeyInfo.Shift;
            KeyComboBox.SelectedItem = hotkeyInfo.Key;
        }
    }
}
