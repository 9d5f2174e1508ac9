/*
 * Power menu page whose images come from embedded resources. Restart, sleep and shutdown each
 * navigate to InfoPage.Instance first and then ask the system to power down. The back button
 * returns to the previous page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FrontDisplay.NativeMethods;
using FrontDisplay.Properties;

namespace FrontDisplay.Power
{
    /// <summary>
    /// Логика взаимодействия для PowerPage.xaml
    /// </summary>
    public partial class PowerPage
    {
        public PowerPage()
        {
            InitializeComponent();
            RestartImage.Source = Utility.LoadBitmap(Properties.Resources.Reboot);
            SleepImage.Source = Utility.LoadBitmap(Properties.Resources.Standby);
            ShutdownImage.Source = Utility.LoadBitmap(Properties.Resources.Shutdown);
            this.IsVisibleChanged += PowerPageIsVisibleChanged;
        }

        private void PowerPageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
            }
        }

        private void BackButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // No animation is passed, so Navigation uses Fadeout.
            this.NavigateBack();
        }


        private void RestartButtonClick(object sender, RoutedEventArgs e)
        {
            Navigation.Navigate(InfoPage.Instance);
            WinApi.DoExitWin(WinApi.ExitWindows.Restart);
        }

        private void SleepButtonClick(object sender, RoutedEventArgs e)
        {
            Navigation.Navigate(InfoPage.Instance);
            // Suspends with force set to true and wake events disabled, so applications are not
            // asked first and wake timers cannot resume the machine.
            System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Suspend, true, true);
        }

        private void ShutdownButtonClick(object sender, RoutedEventArgs e)
        {
            Navigation.Navigate(InfoPage.Instance);
            WinApi.DoExitWin(WinApi.ExitWindows.Shutdown);
        }
    }
}
