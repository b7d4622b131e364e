/*
 * A WPF message window that shows a text with a confirm button and, optionally, a cancel button.
 * The window is its own DataContext, so the XAML binds to the Message and IsOkDialog dependency
 * properties, and IsOkDialog holds the confirm button's caption. Each constructor registers the
 * global resource manager and applies the client culture before loading the XAML. The button
 * handlers set DialogResult when the window was opened with ShowDialog, detected through a private
 * Window field, and otherwise just close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Reflection;

using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.ObviVan.Resources.Settings;
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.ObviVan.Presentation.Messages
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog
    {
        public MessageDialog()
        {
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);

            // Choose Locale from the client settings.
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);

            InitializeComponent();
            DataContext = this;
          
            // Without a message argument the dialog is in two-button mode: the confirm caption is
            // the localized Yes text and the cancel button stays visible.
            IsOkDialog = GlobalRsrc.btnYes;
        }

        public MessageDialog(string message, bool isOkDialog)
        {
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);

            // Choose Locale from the client settings.
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);

            InitializeComponent();
            DataContext = this;
            Message = message;


            // In OK mode the caption is the literal "Ok", not a localized string, and the cancel
            // button is disabled and collapsed, so it can't be clicked and takes no layout space.
            if (isOkDialog)
            {
                IsOkDialog = "Ok";
                CancelCmd.IsEnabled = false;
                CancelCmd.Visibility = Visibility.Collapsed;
            }
            else
            {
                IsOkDialog = GlobalRsrc.btnYes;
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, so this form always gets the Yes caption and a
        /// visible cancel button.
        /// </summary>
        public MessageDialog(string message) : this()
        {
            Message = message;
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string IsOkDialog
        {
            get { return (string)GetValue(IsOkDialogProperty); }
            set { SetValue(IsOkDialogProperty, value); }
        }

        private void CancelCmd_Click(object sender, RoutedEventArgs e)
        {
            // WPF throws when DialogResult is set on a window not shown with ShowDialog, so
            // modeless windows are closed instead; on a modal window, setting it closes the window
            // and makes ShowDialog return false.
            if (IsModal())
                DialogResult = false;
            else
                Close();
        }

        private void OkCmd_Click(object sender, RoutedEventArgs e)
        {
            if (IsModal())
                DialogResult = true;
            else
                Close();
        }

        public bool IsModal()
        {
            // Reads the framework's private _showingAsDialog flag by reflection; if the field is
            // absent, GetField returns null and the window counts as modeless.
            FieldInfo fieldInfo = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);
            return fieldInfo != null && (bool)fieldInfo.GetValue(this);
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                "Message",                      // Property Name
                typeof(string),                 // Property Type
                typeof(MessageDialog),          // Our control class
                new PropertyMetadata(null)      // Default value
            );

        public static readonly DependencyProperty IsOkDialogProperty =
            DependencyProperty.Register(
                "IsOkDialog",                   // Property Name
                typeof(string),                 // Property Type
                typeof(MessageDialog),          // Our control class
                new PropertyMetadata(null)      // Default value
            );
    }
}
