/*
 * Displays one ResourceItem and tells its owner when it is clicked. BoundResource is a dependency
 * property whose change callback makes the item the control's DataContext, and OnResourceClick
 * re-raises a click as the ResourceClick event.
 */
using System.Windows;
using System.Windows.Controls;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for ResourceItemControl.xaml
    /// </summary>
    public partial class ResourceItemControl
    {
        public static readonly DependencyProperty BoundResourceProperty =
                                               DependencyProperty.Register("BoundResource",
                                                    typeof(ResourceItem), typeof(ResourceItemControl),
                                                    new FrameworkPropertyMetadata(new
                                                    PropertyChangedCallback(OnBoundResourceChanged)));

        public ResourceItem BoundResource
        {
            get
            {
                return (ResourceItem)GetValue(BoundResourceProperty);
            }

            set
            {
                SetValue(BoundResourceProperty, value);
            }
        }

        /// <summary>
        /// Replaces the whole DataContext, so once BoundResource is set, any DataContext inherited
        /// from the parent is overridden.
        /// </summary>
        public static void OnBoundResourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as ResourceItemControl).DataContext = args.NewValue;
        }


        public ResourceItemControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Listeners get this control as sender and blank args, so they identify the resource
        /// through BoundResource.
        /// </summary>
        public event RoutedEventHandler ResourceClick;


        private void OnResourceClick(object sender, RoutedEventArgs e)
        {
            if (ResourceClick != null)
                ResourceClick(this, new RoutedEventArgs());
        }
    }
}
