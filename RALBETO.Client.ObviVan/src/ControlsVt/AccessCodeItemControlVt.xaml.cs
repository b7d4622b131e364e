/*
 * Presents one AccessCodeItem as a clickable tile. Assigning BoundCodeItem makes the item the
 * DataContext for the XAML bindings. Hovering the grid lightens the border, and leaving sets a
 * fixed dark grey. A click on the go button and a mouse-down on the control both raise BtnGoClick
 * with the control as sender, so a parent handles either action through one event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RALBETO.Contracts.Business;
using RALBETO.Client.ObviVan.BusinessLogic;
using RALBETO.Client.ObviVan.BusinessLogic.Items;


namespace RALBETO.Client.ObviVan.ControlsVt
{
	/// <summary>
	/// Interaction logic for AccessCodeItemControl.xaml
	/// </summary>
	public partial class AccessCodeItemControlVt : UserControl
	{
		#region Constructor
		public AccessCodeItemControlVt()
		{
			InitializeComponent();
		}
		#endregion

		#region Bound properties and methods
		public AccessCodeItem BoundCodeItem
		{
			get { return (AccessCodeItem)GetValue(BoundCodeItemProperty); }
			set { SetValue(BoundCodeItemProperty, value); }
		}

        public static readonly DependencyProperty BoundCodeItemProperty =
            DependencyProperty.Register("BoundCodeItem",
                                        typeof(AccessCodeItem),
                                        typeof(AccessCodeItemControlVt),
                                        new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBoundCodeItemChanged)));

		public static void OnBoundCodeItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
            (sender as AccessCodeItemControlVt).DataContext = args.NewValue;
		}
		#endregion

		#region MouseEnter and MouseLeave
        /// <summary>
        /// Replaced with a new converter on each hover change and holds no state between calls.
        /// </summary>
        BrushConverter bc;
		private void gridItem_MouseEnter(object sender, MouseEventArgs e)
		{
			bc = new BrushConverter();
			borderItem.BorderBrush = (Brush) bc.ConvertFrom("#FFC3CACE");
		}

		private void gridItem_MouseLeave(object sender, MouseEventArgs e)
		{
			bc = new BrushConverter();
			// Leaving always sets this fixed colour rather than restoring the earlier brush, so
			// any border colour set elsewhere is replaced after the first hover.
			borderItem.BorderBrush = (Brush) bc.ConvertFrom("#454545");
		}
		#endregion
		
		#region button go event
        public event RoutedEventHandler BtnGoClick = null;
        private void OnButtonGoClick(object sender, RoutedEventArgs e)
        {
            if (BtnGoClick != null)
            {
                // Fresh empty arguments are raised, so subscribers see this control as sender and
                // none of the button's original event data.
                BtnGoClick(this, new RoutedEventArgs());
            }
        }
        #endregion

        #region Single mouse click event
        /// <summary>
        /// A mouse-down anywhere that reaches this handler raises the same BtnGoClick, making the
        /// whole tile act as the go action.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (BtnGoClick != null)
            {
                BtnGoClick(this, new RoutedEventArgs());
            }
        }
        #endregion
	}
}
