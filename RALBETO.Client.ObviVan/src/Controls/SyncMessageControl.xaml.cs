using System.Windows;
using System.Windows.Controls;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.Controls;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for SyncMessageControl.xaml
    /// </summary>
    public partial class SyncMessageControl : UserControl
    {
        /// <summary>
        /// Binding propery that holds a sync message to be displayed and selected
        /// </summary>
        public static readonly DependencyProperty BoundSyncMessageProperty =
            DependencyProperty.Register("BoundSyncMessage", typeof(SyncMessageItem), typeof(SyncMessageControl),
                new FrameworkPropertyMetadata(OnBoundSyncMessageChanged));

        /// <summary>
        /// Function item to hold in the sync message control
        /// </summary>
        public SyncMessageItem BoundSyncMessage
        {
            // Setting this replaces DataContext with the message item through
            // OnBoundSyncMessageChanged.
            get => (SyncMessageItem)GetValue(BoundSyncMessageProperty);
            set => SetValue(BoundSyncMessageProperty, value);
        }

        /// <summary>
        /// SyncMessageControl Class constructor
        /// </summary>
        public SyncMessageControl()
        {
            // The labels and image get their content from bindings against the DataContext set by
            // BoundSyncMessage.
            InitializeComponent();
        }


        /// <summary>
        /// Handler when the bound sync message has changed
        /// </summary>
        /// <param name="sender">This dependency object</param>
        /// <param name="args">This dependency object event args</param>
        public static void OnBoundSyncMessageChanged(DependencyObject sender,
                                                  DependencyPropertyChangedEventArgs args)
        {
            (sender as SyncMessageControl).DataContext = args.NewValue;
        }
    }
}
