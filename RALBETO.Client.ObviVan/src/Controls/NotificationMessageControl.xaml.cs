/*
 * Shows one NotificationMessageItem in a WPF control whose XAML bindings read from the
 * DataContext. Assigning BoundMessage runs OnBoundMessageChanged, which copies the new item into
 * DataContext so the markup refreshes. Releasing the mouse on the icon hides the control itself.
 * RaiseCloseClick passes its arguments on to OnCloseClick subscribers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.Controls
{
	/// <summary>
	/// Interaction logic for NotificationMessageControl.xaml
	/// </summary>
	public partial class NotificationMessageControl : UserControl
	{
		#region Constructor
		public NotificationMessageControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Bound properties and methods
		public NotificationMessageItem BoundMessage
		{
			get { return (NotificationMessageItem)GetValue(BoundMessageProperty); }
			set { SetValue(BoundMessageProperty, value); }
		}

		public static readonly DependencyProperty BoundMessageProperty =
			DependencyProperty.Register("BoundMessage",
										typeof(NotificationMessageItem),
										typeof(NotificationMessageControl),
										new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBoundMessageChanged)));

		public static void OnBoundMessageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// The as-cast with a null check makes the callback do nothing when the sender is some
			// other object.
			NotificationMessageControl control = sender as NotificationMessageControl;
			if (control != null)
			{
				// Refresh the data context....
				control.DataContext = args.NewValue;
			}
		}
		#endregion

		#region on close click event handler
		public event RoutedEventHandler OnCloseClick;

		protected virtual void RaiseCloseClick(RoutedEventArgs e)
		{
			// Copying the delegate to a local first means a subscriber removed between the null
			// check and the call cannot leave a null to invoke.
			RoutedEventHandler handler = OnCloseClick;
			if (handler != null)
			{
				handler(this, e);
			}
			// Handled is set even when no subscriber is attached, so the routed event stops here
			// either way.
			e.Handled = true;
		}

		private void ConnectivityIcon_MouseUp(object sender, MouseButtonEventArgs e)
		{
            // Hidden, unlike Collapsed, keeps the control's layout space, so surrounding elements
            // do not shift.
            Visibility = Visibility.Hidden;
        }
		#endregion
	}
}
