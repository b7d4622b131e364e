using System.Windows;
using System.Windows.Controls;
using log4net;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for SectionItemControl.xaml
    /// </summary>
    public partial class SectionItemControl
    {
        public SectionItemControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty BoundItemProperty =
                                                       DependencyProperty.Register("BoundItem",
                                                        typeof (SectionItem), typeof (SectionItemControl),
                                                        new FrameworkPropertyMetadata(new
                                                        PropertyChangedCallback(OnBoundItemChanged)));

        public SectionItem BoundItem
        {
            get
            {
                return (SectionItem) GetValue(BoundItemProperty);
            }

            set
            {
                SetValue(BoundItemProperty, value);
            }
        }

        /// <summary>
        /// Defaults to an empty string. The XAML label binds to it through a RelativeSource to this
        /// UserControl, so it does not depend on the DataContext.
        /// </summary>
        public static readonly DependencyProperty PointBreakdownProperty =
            DependencyProperty.Register("PointBreakdown", typeof(string), typeof(SectionItemControl), new PropertyMetadata(""));

        public string PointBreakdown
        {
            get
            {
                return (string)GetValue(PointBreakdownProperty);
            }
            set
            {
                SetValue(PointBreakdownProperty, value);
            }
        }

        /// <summary>
        /// Sets the DataContext first, then shows the collapsed PointsLabel. The label is shown
        /// only when the new SectionItem has a non-blank PointListBreakdown. Null, empty or
        /// whitespace text leaves the label's visibility and text unchanged.
        /// </summary>
        public static void OnBoundItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var item = sender as SectionItemControl;
            if (item != null)
                item.DataContext = args.NewValue;
            // Null, or a value that is not a SectionItem, gives null here and skips the label
            // update.
            var i = args.NewValue as SectionItem;
            if (item != null && i != null && !string.IsNullOrWhiteSpace(i.PointListBreakdown))
            { item.PointsLabel.Visibility = Visibility.Visible; item.SetValue(PointBreakdownProperty, i.PointListBreakdown); }
        }
    }
}
