/*
 * Displays one SectionItem and, when the item has a point breakdown, shows a label for it. Setting
 * BoundItem runs OnBoundItemChanged, which makes the item the DataContext and copies its
 * PointListBreakdown into the PointBreakdown property. PointBreakdown starts as an empty string,
 * and in this class it is written only by that callback.
 */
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
        /// Defaults to an empty string and has no change callback, so setting it directly does not
        /// alter the label's visibility.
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

        public static void OnBoundItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as SectionItemControl;
            if (control != null)
                control.DataContext = args.NewValue;
            var sectionItem = args.NewValue as SectionItem;
            // Only a non-blank breakdown shows the label. A later item with a blank breakdown, or
            // a null item, leaves the label visible and the previous text in PointBreakdown,
            // because nothing here hides or clears them.
            if (control != null && sectionItem != null && !string.IsNullOrWhiteSpace(sectionItem.PointListBreakdown))
            { control.PointsLabel.Visibility = Visibility.Visible; control.SetValue(PointBreakdownProperty, sectionItem.PointListBreakdown); }
        }
    }
}
