/*
 * Code-behind for the music parameters page, which loads its XAML-defined layout on construction.
 */
using System.Windows.Controls;

namespace FrontDisplay.Music
{
	public partial class ParametersPage : UserControl
	{
		public ParametersPage()
		{
			InitializeComponent();
		}
	}
}
