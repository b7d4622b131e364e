/*
 * Shows a find-and-replace dialog whose buttons each forward to one call on the
 * FindReplaceDecorator passed to the constructor, so the search and replace work happens in the
 * decorator and not in the window. The decorator is also the window's DataContext, so the XAML
 * bindings and the click handlers act on the same instance. Right-to-left client settings mirror
 * the layout, and dragging the title bar moves the window.
 */
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Interaction logic for FindReplaceSearchWindow.xaml
    /// </summary>
    public partial class FindReplaceSearchWindow : MetroWindow
    {
        private FindReplaceDecorator _findDecorator;

        public FindReplaceSearchWindow(FindReplaceDecorator decorator)
        {
            InitializeComponent();

            if(ClientSettings.Instance.IsRtl())
                FlowDirection = FlowDirection.RightToLeft;

            // The chained assignment stores the decorator in the field and sets it as the
            // DataContext, so bindings and handlers share one object.
            DataContext = _findDecorator = decorator;
        }

        private void TitleBarGridOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            DragMove();
        }


        /// <summary>
        /// Click handlers read the decorator through this property, so setting it changes where
        /// clicks go, but the DataContext set in the constructor stays the same.
        /// </summary>
        public FindReplaceDecorator FindDecorator
        {
            get { return _findDecorator; }
            set { _findDecorator = value; }
        }

        private void cmdNext_Click(object sender, RoutedEventArgs e)
        {
            FindDecorator.FindNext(false);
        }

        private void cmdPrevious_Click(object sender, RoutedEventArgs e)
        {
            FindDecorator.FindPrevious();
        }




        private void cmdAll_Click(object sender, RoutedEventArgs e)
        {
            FindDecorator.FindAll();
        }


        private void CmdReplaceNext_OnClick(object sender, RoutedEventArgs e)
        {
            FindDecorator.Replace();
        }

        private void CmdReplaceAll_OnClick(object sender, RoutedEventArgs e)
        {
            FindDecorator.ReplaceAll(true);
        }

        private void CmdClose_OnClick(object sender, RoutedEventArgs e)
        {
           FindDecorator.CloseWindow();
        }

        /// <summary>
        /// Escape closes the window directly with Close, while the Close button calls the
        /// decorator's CloseWindow instead.
        /// </summary>
        private void FindReplaceSearchWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
                Close();
        }
    }
}
