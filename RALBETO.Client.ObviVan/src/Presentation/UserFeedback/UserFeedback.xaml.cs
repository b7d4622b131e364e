using System.Windows;
using System.Windows.Controls;
using RALBETO.Client.ObviVan.Resources.Service;
using MahApps.Metro;
using MahApps.Metro.Controls;

namespace RALBETO.Client.ObviVan.Presentation.UserFeedback
{
    /// <summary>
    ///     Interaction logic for UserFeedback.xaml
    /// </summary>
    public partial class UserFeedback
    {
        readonly UserFeedbackViewModel _model;

        public UserFeedback(System.Net.WebProxy proxy=null)
        {
            _model = new UserFeedbackViewModel(proxy);
            
            InitializeComponent();         
            

            DataContext = _model;
        }

        private void PostCmd_OnClick(object sender, RoutedEventArgs e)
        {

            // IsChecked is a nullable bool, so null counts as unchecked. The capture covers the
            // primary screen from its top-left corner, sized in device pixels (not the scaled
            // units of SystemParameters), and is taken before Close so the window is still open
            // when it runs.
            if (IncludeScreenCheckB.IsChecked != null && IncludeScreenCheckB.IsChecked.Value) _model.TakeScreenCapture(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, new System.Drawing.Point(0, 0));
                Close();
        }

        private void UserFeedback_OnLoaded(object sender, RoutedEventArgs e)
        {
         
                // Selects the first category on load; this throws if the list is empty.
                CategoryComboB.SelectedIndex = 0;

        }

        private void ScreenCaptureCmd_OnClick(object sender, RoutedEventArgs e)
        {

        }
    }
}
