using System.Windows.Controls;

namespace FrontDisplay.Clock
{
    /// <summary>
    /// Логика взаимодействия для DateControl.xaml
    /// </summary>
    public partial class DateControl
    {
        public DateControl()
        {
            // Loads the XAML layout; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
