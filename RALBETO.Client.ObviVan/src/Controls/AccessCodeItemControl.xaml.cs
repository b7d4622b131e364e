/*
 * Shows one AccessCodeItem and reports activation to its owner. Setting BoundCodeItem, from code
 * or a binding, runs OnBoundCodeItemChanged, which makes the item the DataContext so the markup's
 * bindings read from it. A go-button click and a mouse press on the control both raise the single
 * BtnGoClick event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for AccessCodeItemControl.xaml
    /// </summary>
    public partial class AccessCodeItemControl
    {
        /// <summary>
        /// Raised with this control as sender and fresh, empty RoutedEventArgs, so listeners find
        /// the item through the sender's BoundCodeItem rather than through the args.
        /// </summary>
        public event RoutedEventHandler BtnGoClick;

        public AccessCodeItemControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty BoundCodeItemProperty =
                                               DependencyProperty.Register("BoundCodeItem",
                                                    typeof(AccessCodeItem), typeof(AccessCodeItemControl),
                                                    new FrameworkPropertyMetadata(new
                                                    PropertyChangedCallback(OnBoundCodeItemChanged)));

        public AccessCodeItem BoundCodeItem
        {
            get
            {
                return (AccessCodeItem)GetValue(BoundCodeItemProperty);
            }

            set
            {
                SetValue(BoundCodeItemProperty, value);
            }
        }

        private void OnButtonGoClick(object sender, RoutedEventArgs e)
        {
            if (BtnGoClick != null)
                BtnGoClick(this, new RoutedEventArgs());
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (BtnGoClick != null)
                BtnGoClick(this, new RoutedEventArgs());
        }

        public static void OnBoundCodeItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as AccessCodeItemControl;
            // Senders of any other type are ignored, and a null new value clears the DataContext.
            if (control != null)
                control.DataContext = args.NewValue;
        }
    }
}
