/*
 * Displays one ProjectItem and has no behaviour beyond binding. Setting BoundItem runs
 * OnBoundItemChanged, which copies the new value into DataContext so the markup's bindings resolve
 * against the project.
 */
using System.Windows;
using System.Windows.Controls;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for ProjectItemControl.xaml
    /// </summary>
    public partial class ProjectItemControl : UserControl
    {
        public ProjectItemControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty BoundItemProperty =
                                               DependencyProperty.Register("BoundItem",
                                                    typeof(ProjectItem), typeof(ProjectItemControl),
                                                    new FrameworkPropertyMetadata(new
                                                    PropertyChangedCallback(OnBoundItemChanged)));

        public ProjectItem BoundItem
        {
            get
            {
                return (ProjectItem)GetValue(BoundItemProperty);
            }

            set
            {
                SetValue(BoundItemProperty, value);
            }
        }

        /// <summary>
        /// The property is registered with this type as its owner, so the sender here is a
        /// ProjectItemControl; a null new value clears the DataContext.
        /// </summary>
        public static void OnBoundItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as ProjectItemControl).DataContext = args.NewValue;
        }

    }
}
