namespace FrontDisplay.Weather
{
    /// <summary>
    /// The weather on the info page: condition, temperature and date.
    /// </summary>
    public partial class WeatherControl
    {
        /// <summary>
        /// Builds the controls declared in the XAML part of this class.
        /// </summary>
        public WeatherControl()
        {
            InitializeComponent();
        }
    }
}
