/*
 * Displays one QuestionFeedbackItem. Assigning BoundItem makes the item the DataContext, so the
 * XAML bindings show it. When a check handler in the markup runs OnItemChecked, the control raises
 * its own ItemChecked event, letting a parent react to a choice without reaching into the
 * control's inner elements.
 */
using System.Windows;
using System.Windows.Controls;

using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic;

namespace RALBETO.Client.ObviVan.ControlsVt
{
	/// <summary>
	/// Interaction logic for QuestionFeedbackControl.xaml
	/// </summary>
	public partial class QuestionFeedbackControlVt : UserControl
	{
		#region Constructor
		public QuestionFeedbackControlVt()
		{
			InitializeComponent();
		}
		#endregion

		#region Bound properties and methods
		public QuestionFeedbackItem BoundItem
		{
			get { return (QuestionFeedbackItem)GetValue(BoundItemProperty); }
			set { SetValue(BoundItemProperty, value); }
		}

		public static readonly DependencyProperty BoundItemProperty =
			DependencyProperty.Register("BoundItem",
										typeof(QuestionFeedbackItem),
										typeof(QuestionFeedbackControlVt),
										new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBoundItemChanged)));

		/// <summary>
		/// A null NewValue clears the DataContext and so empties the bound display.
		/// </summary>
		public static void OnBoundItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			(sender as QuestionFeedbackControlVt).DataContext = args.NewValue;
		}
		#endregion

        #region Event handlers
        public event RoutedEventHandler ItemChecked;

        /// <summary>
        /// Raised with this control as sender and fresh arguments rather than the inner element's,
        /// so subscribers find the item through the sender's BoundItem or DataContext.
        /// </summary>
        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            if (ItemChecked != null)
                ItemChecked(this, new RoutedEventArgs());
        }
        #endregion
    }
}
