/*
 * Code-behind for a wait display that only loads its XAML markup through InitializeComponent and
 * adds no state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RALBETO.Client.ObviVan.Controls
{
	/// <summary>
	/// Interaction logic for WaitControl.xaml
	/// </summary>
	public partial class WaitControl : UserControl
	{
		#region Constructor
		public WaitControl()
		{
			InitializeComponent();
		}
		#endregion
	}
}
