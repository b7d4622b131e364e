/*
 * Shows one QuestionItem and forwards check actions to its owner. Assigning BoundItem runs
 * OnBoundItemChanged, which makes the item the DataContext for the markup's bindings. On load, the
 * colour of the question text is chosen from the current theme setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.ObviVan.Controls
{
    public partial class FinalListItemControl
    {
        /// <summary>
        /// Raised from OnItemChecked with this control as sender and new empty args, so the owner
        /// reads the question through BoundItem.
        /// </summary>
        public event RoutedEventHandler ItemChecked;

        public FinalListItemControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty BoundItemProperty =
                                                       DependencyProperty.Register("BoundItem",
                                                        typeof (QuestionItem), typeof (FinalListItemControl),
                                                        new FrameworkPropertyMetadata(new
                                                        PropertyChangedCallback(OnBoundItemChanged)));

        public QuestionItem BoundItem
        {
            get
            {
                return (QuestionItem) GetValue(BoundItemProperty);
            }

            set
            {
                SetValue(BoundItemProperty, value);
            }
        }

        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            if (ItemChecked != null)
                ItemChecked(this, new RoutedEventArgs());
        }

        public static void OnBoundItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as FinalListItemControl;
            if (control != null)
                control.DataContext = args.NewValue;
        }

        /// <summary>
        /// The theme is read on each Loaded, so a later theme change is not applied until the
        /// control is loaded again; the dark theme gives white text, and any other theme gives
        /// black.
        /// </summary>
        private void FinalListItemControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            QuestionNameText.Foreground = ClientSettings.Instance.IsDarkTheme ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Black);
        }
    }
}
