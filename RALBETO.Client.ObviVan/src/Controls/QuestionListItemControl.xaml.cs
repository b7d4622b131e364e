using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.Controls;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for QuestionListItemControl.xaml
    /// </summary>
    public partial class QuestionListItemControl : UserControl
    {
        #region <public attributes>

        /// <summary>
        /// Binding propery that holds a question to be displayed and selected
        /// </summary>
        public static readonly DependencyProperty BoundItemProperty =
            DependencyProperty.Register("BoundItem", typeof(QuestionItem), typeof(QuestionListItemControl),
                new FrameworkPropertyMetadata(OnBoundItemChanged));

        /// <summary>
        /// Question item bound to the control
        /// </summary>
        public QuestionItem BoundItem
        {
            // Setting BoundItem replaces DataContext with the question item through
            // OnBoundItemChanged.
            get => (QuestionItem)GetValue(BoundItemProperty);
            set => SetValue(BoundItemProperty, value);
        }

        /// <summary>
        /// QuestionListItemControl Class constructor
        /// </summary>
        public QuestionListItemControl()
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
            // Wired to the radio button Click in XAML, so it fires on each click, including one on
            // an already checked button.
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
            // The type check lets the callback ignore any other sender instead of throwing.
            var questionItemControl = sender as QuestionListItemControl;
            if (questionItemControl != null)
            {
                questionItemControl.DataContext = args.NewValue;
            }
        }

        #endregion
    }
}
