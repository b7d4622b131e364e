using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for QuestionFeedbackControl.xaml
    /// </summary>
    public partial class QuestionFeedbackControl : UserControl
    {
        #region <public attributes>

        /// <summary>
        /// Binding propery that holds a question to be displayed and selected
        /// </summary>
        public static readonly DependencyProperty BoundItemProperty =
            DependencyProperty.Register("BoundItem", typeof(QuestionFeedbackItem), typeof(QuestionFeedbackControl),
                new FrameworkPropertyMetadata(OnBoundItemChanged));

        /// <summary>
        /// Question feedback item bound to the control
        /// </summary>
        public QuestionFeedbackItem BoundItem
        {
            // Setting BoundItem runs OnBoundItemChanged, which makes the item the DataContext for
            // the XAML bindings.
            get => (QuestionFeedbackItem)GetValue(BoundItemProperty);
            set => SetValue(BoundItemProperty, value);
        }

        /// <summary>
        /// QuestionFeedbackControl Class constructor
        /// </summary>
        public QuestionFeedbackControl()
        {
            InitializeComponent();
        }

        #endregion

        #region <events>

        /// <summary>
        /// Event raised when the radio button is clicked
        /// </summary>
        public event RoutedEventHandler ItemChecked;

        /// <summary>
        /// Event raised when the radio button is clicked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args</param>
        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            // Listeners receive this control as sender with fresh args rather than the radio
            // button's args.
            if (ItemChecked != null)
                ItemChecked(this, new RoutedEventArgs());
        }

        #endregion

        #region <static methods>

        /// <summary>
        /// Handler when the bound question has changed
        /// </summary>
        /// <param name="sender">This dependency object</param>
        /// <param name="args">This dependency object event args</param>
        public static void OnBoundItemChanged(DependencyObject sender,
                                              DependencyPropertyChangedEventArgs args)
        {
            (sender as QuestionFeedbackControl).DataContext = args.NewValue;
        }

        #endregion
    }
}
