/*
 * Displays a UsernameItem by making the value assigned to BoundUser the control's DataContext, so
 * XAML bindings resolve against that user.
 */
using System.Windows;
using System.Windows.Controls;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.Controls
{
	/// <summary>
	/// Interaction logic for UsernameControl.xaml
	/// </summary>
	public partial class UsernameControl : UserControl 
	{
		#region Constructor
		public UsernameControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Bound properties and methods
		public UsernameItem BoundUser
		{
			get { return (UsernameItem)GetValue(BoundUserProperty); }
			set { SetValue(BoundUserProperty, value); }
		}

		public static readonly DependencyProperty BoundUserProperty =
			DependencyProperty.Register("BoundUser", 
										typeof(UsernameItem), 
										typeof(UsernameControl),
										new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBoundUserChanged)));

		/// <summary>
		/// Setting BoundUser to null also clears the DataContext, which empties every binding in
		/// the markup.
		/// </summary>
		public static void OnBoundUserChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			(sender as UsernameControl).DataContext = args.NewValue;
		}
		#endregion
	}
}
