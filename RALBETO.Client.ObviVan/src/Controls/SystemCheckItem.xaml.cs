using System.Windows;
using System.Windows.Controls;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// One row of the system check: the view of a SysChkItem (its DataContext). The link raises
    /// RunCheck so the window can run that check again; the window disables the link while the
    /// check runs (LinkButtonIsEnabled).
    /// </summary>
    public partial class SystemCheckItem : UserControl
    {
        public static readonly RoutedEvent RunCheckEvent = EventManager.RegisterRoutedEvent(
            "RunCheck", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SystemCheckItem));

        public static readonly DependencyProperty LinkButtonIsEnabledProperty = DependencyProperty.Register(
            "LinkButtonIsEnabled", typeof(bool), typeof(SystemCheckItem), new PropertyMetadata(true));

        public SystemCheckItem()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler RunCheck
        {
            add { AddHandler(RunCheckEvent, value); }
            remove { RemoveHandler(RunCheckEvent, value); }
        }

        public bool LinkButtonIsEnabled
        {
            get { return (bool)GetValue(LinkButtonIsEnabledProperty); }
            set { SetValue(LinkButtonIsEnabledProperty, value); }
        }

        private void RunCheckLink_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RunCheckEvent, this));
        }
    }
}
