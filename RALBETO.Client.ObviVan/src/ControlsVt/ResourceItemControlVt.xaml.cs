/*
 * Displays one ResourceItem. Assigning BoundResource makes the item the DataContext for the XAML
 * bindings. A click routed to OnResourceClick is raised again as ResourceClick with the control as
 * sender, so a parent can find which resource was chosen.
 */
using System.Windows;
using System.Windows.Controls;

using RALBETO.Client.ObviVan.BusinessLogic;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.ControlsVt
{
	/// <summary>
	/// Interaction logic for ResourceItemControl.xaml
	/// </summary>
	public partial class ResourceItemControlVt : UserControl
	{
		#region Constructor
		public ResourceItemControlVt()
		{
			InitializeComponent();
		}
		#endregion

		#region Bound properties and methods
		public ResourceItem BoundResource
		{
			get { return (ResourceItem)GetValue(BoundResourceProperty); }
			set { SetValue(BoundResourceProperty, value); }
		}

		public static readonly DependencyProperty BoundResourceProperty =
			DependencyProperty.Register("BoundResource",
										typeof(ResourceItem),
										typeof(ResourceItemControlVt),
										new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBoundResourceChanged)));

		/// <summary>
		/// A null NewValue clears the DataContext along with every binding in the markup.
		/// </summary>
		public static void OnBoundResourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			(sender as ResourceItemControlVt).DataContext = args.NewValue;
		}
		#endregion
		
		#region event handlers
		public event RoutedEventHandler ResourceClick = null;

		/// <summary>
		/// Only the control itself is passed as sender, with new empty arguments, so the inner
		/// element's event data does not reach subscribers.
		/// </summary>
		private void OnResourceClick(object sender, RoutedEventArgs e)
		{
			if (ResourceClick != null)
			{
				ResourceClick(this, new RoutedEventArgs());
			}
        }
        #endregion
	}
}
