using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.Controls;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for TestItemControl.xaml
    /// </summary>
    public partial class TestItemControl : UserControl
    {
        /// <summary>
        /// Binding propery that holds a test item to be displayed and selected
        /// </summary>
        public static readonly DependencyProperty BoundTestProperty =
            DependencyProperty.Register("BoundTest", typeof(TestItem), typeof(TestItemControl),
                new FrameworkPropertyMetadata(OnBoundTestChanged));

        /// <summary>
        /// Test item bound to the control
        /// </summary>
        public TestItem BoundTest
        {
            // Setting BoundTest makes the test item the DataContext through OnBoundTestChanged.
            get => (TestItem)GetValue(BoundTestProperty);
            set => SetValue(BoundTestProperty, value);
        }
        /// <summary>
        /// Handler when the bound test has changed
        /// </summary>
        /// <param name="sender">This dependency object</param>
        /// <param name="args">This dependency object event args</param>
        public static void OnBoundTestChanged(DependencyObject sender,
                                              DependencyPropertyChangedEventArgs args)
        {
            // The type check lets the callback ignore any other sender instead of throwing.
            var testItemControl = sender as TestItemControl;
            if (testItemControl != null)
            {
                testItemControl.DataContext = args.NewValue;
            }
        }

        /// <summary>
        /// TestItemControl Class constructor
        /// </summary>
        public TestItemControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event raised when the go button is clicked
        /// </summary>
        public event RoutedEventHandler BtnGoClick;

        /// <summary>
        /// Event raised when the go button is clicked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args</param>
        private void OnButtonGoClick(object sender, RoutedEventArgs e)
        {
            // Listeners receive this control as sender with fresh args.
            if (BtnGoClick != null)
                BtnGoClick(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Raises the go click event when the control is clicked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args</param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button down on the control raises the same event as the button, and a
            // click on the button itself can raise it twice, once here and once from its Click.
            if (BtnGoClick != null)
                BtnGoClick(this, new RoutedEventArgs());
        }
    }
}
