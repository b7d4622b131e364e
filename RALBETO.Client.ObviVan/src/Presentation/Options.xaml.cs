/*
 * Runs the options dialog, where the user edits proxy settings, chooses the theme and accent
 * colour, and picks the directories for saved projects and test templates. The dialog binds to
 * itself, so the two directory properties drive their bound controls through PropertyChanged. On
 * load, the current theme, accent, default directories and the proxy values held by CommObject are
 * copied into the controls. Save validates and persists the proxy settings first, then hands
 * CommObject to an owning Login window, persists any changed directories, and closes with
 * DialogResult true. Theme and accent changes are applied and stored as soon as they are selected,
 * independent of Save or Cancel.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.Resources;
using MahApps.Metro;

namespace RALBETO.Client.ObviVan.Presentation
{
    public partial class Options : WindowBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public UserProxyDataHandler _userProxyDataHandler;
        /// <summary>
        /// Backing fields for CurrentGspDirectory and CurrentGtDirectory; write them only through
        /// the properties so bound controls are notified.
        /// </summary>
        private string _currentGspDirectory;
        private string _currentGtDirectory;


        #region Constructor

        public Options()
         {
             InitializeComponent();

            // Binding to itself lets the XAML read CurrentGspDirectory and CurrentGtDirectory
            // directly from this window.
            DataContext = this;

             // The stored setting is cast to the WPF FlowDirection enum, so the saved value must
             // be a valid member of that enum.
             FlowDirection = (FlowDirection) ClientSettings.Instance.FlowDirection;

         }

        public string CurrentGspDirectory
        {
            get { return _currentGspDirectory; }
            set
            {
                // Assigning the same path again raises no PropertyChanged, so bindings are not
                // refreshed needlessly.
                if (value == _currentGspDirectory) return;
                _currentGspDirectory = value;
                OnPropertyChanged("CurrentGspDirectory");
            }
        }

        public string CurrentGtDirectory
        {
            get { return _currentGtDirectory; }
            set
            {
                if (value == _currentGtDirectory) return;
                _currentGtDirectory = value;
                OnPropertyChanged("CurrentGtDirectory");
            }
        }

        #endregion

        #region Controls methods

        // Cancel
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            // Only the controls are reset; values already persisted and the handler on CommObject
            // stay as they were.
            ClearAll();
           
            DialogResult = false;
        }

        // Save
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            bool saved;
            try
            {
                // A false result means ValidateFields rejected the input and has already written
                // the reason to LblMessage, so the dialog stays open without a further message.
                saved = SaveProxyValues();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ObviVan RALBETO", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // On an exception the user sees both a message box and an error dialog, and the
                // window stays open.
                DialogFactory.CreateErrorDialog("An error occured while attempting to encrypt and persist network configuration.", ex, "OPT:0001-0", true).Show();
                return;
            }
            if(!saved)
                return;

            var login = Owner as Login;
            if (login != null)
            {
                // The owning Login window receives CommObject so it has the newly saved proxy
                // handler.
                login.CommObject = CommObject;
            }

            // A directory still equal to its default becomes blank, so only changed locations are
            // persisted. For example, picking a new templates folder while keeping the default
            // projects folder passes a blank projects path and the new templates path.
            string newGtPath = CurrentGtDirectory != ClientPaths.Instance.SampleDocumentsUpdatable
                                   ? CurrentGtDirectory : "";
            string newGspPath = CurrentGspDirectory != ClientPaths.Instance.SavedProjectsUpdatable
                                   ? CurrentGspDirectory : "";
         
            if(!newGtPath.IsBlank() || !newGspPath.IsBlank()) 
               UpdateNewDirectoryPaths(newGspPath, newGtPath);
            
            DialogResult = true;
        }

        // use authentication checkbox click
        private void chkAuthProxy_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the null test keeps an indeterminate state from
            // reading as checked.
            if (ChkAuthProxy.IsChecked != null && ChkAuthProxy.IsChecked.Value)
            {
                EnableAuthSection();
                return;
            }
            DisableAuthSection();
        }

        //use proxy checkbox click
        private void chkUseProxy_Click(object sender, RoutedEventArgs e)
        {
            if (ChkUseProxy.IsChecked != null && ChkUseProxy.IsChecked.Value)
            {
                // Checking the proxy box enables the authentication fields as well, whatever the
                // authentication checkbox shows.
                EnableIpPortSection();
                EnableAuthSection();
            }
            else
            {
                DisableIpPortSection();
                DisableAuthSection();
            }
        }

        // Directory Configuration Pickers
        private void CmdPickAppDataDir_Click(object sender, RoutedEventArgs e)
        {
           
            var openDir = new System.Windows.Forms.FolderBrowserDialog
            {
               Description = "Select a Directory For ObviVan to Store Saved Projects"
            };

            // Show the FolderBrowserDialog.
            var result = openDir.ShowDialog();
            // Cancelling the folder browser leaves the current path unchanged.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                CurrentGspDirectory = openDir.SelectedPath;
            }
        }

        // Directory pickers
        private void CmdPickTemplatesDir_Click(object sender, RoutedEventArgs e)
        {
            var openDir = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select a Directory For ObviVan to Use For Test Templates"
            };

            // Show the FolderBrowserDialog.
            var result = openDir.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                CurrentGtDirectory = openDir.SelectedPath;
            }
        }

        #endregion

        # region Theme Functions

        private void ColorComboB_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var accent = ColorComboB.SelectedItem as Accent;
            // Skip when nothing is selected or the accent is already the stored one, so the style
            // is not applied again.
            if (accent == null || ClientSettings.Instance.CurrentAccentColorName == accent.Name) return;
           
            ClientSettings.Instance.CurrentAccentColorName = accent.Name;
            // The theme is taken from the other combo box, so the accent and the current theme are
            // applied together.
            ThemeManager.ChangeAppStyle(Application.Current, accent, ThemesComboB.SelectedItem as AppTheme);
        }

        private void DefaultTemplatesCheckB_OnChecked(object sender, RoutedEventArgs e)
        {
            // Checked points the templates directory at EnvDocuments; unchecked restores
            // SampleDocumentsUpdatable.
            var gtCheck = e.Source as CheckBox;
            if (gtCheck != null && gtCheck.IsChecked != null && gtCheck.IsChecked.Value)
                CurrentGtDirectory = ClientPaths.Instance.EnvDocuments;
            else
                CurrentGtDirectory = ClientPaths.Instance.SampleDocumentsUpdatable;
        }
        private void DefaultSavedProjectsCheckB_OnChecked(object sender, RoutedEventArgs e)
        {
            var gspCheck = e.Source as CheckBox;
            // Checked selects EnvDocuments; unchecked returns to SavedProjectsUpdatable.
            if (gspCheck != null && gspCheck.IsChecked != null && gspCheck.IsChecked.Value)
                CurrentGspDirectory = ClientPaths.Instance.EnvDocuments;
            else
                CurrentGspDirectory = ClientPaths.Instance.SavedProjectsUpdatable;
        }
        private void Options_OnLoaded(object sender, RoutedEventArgs e)
        {
              
            ColorComboB.ItemsSource = ThemeManager.Accents;
            ThemesComboB.ItemsSource = ThemeManager.AppThemes;
            var appThemes = ThemeManager.AppThemes.ToList();
            // If no theme has the stored name, FirstOrDefault gives null, IndexOf returns -1, and
            // the selection is left alone.
            var index = appThemes.IndexOf(appThemes.FirstOrDefault(i => i.Name == ClientSettings.Instance.CurrentAppThemeName));            
            // Setting the index raises ThemesComboB_OnSelectionChanged, which returns early
            // because the name already matches the stored one.
            if (index >= 0) ThemesComboB.SelectedIndex = index;

            var accents = ThemeManager.Accents.ToList();
            var acIndex = accents.IndexOf(accents.FirstOrDefault(i => i.Name == ClientSettings.Instance.CurrentAccentColorName));            
            if (acIndex >= 0) ColorComboB.SelectedIndex = acIndex;

            // Both directories start at their defaults, which btnSave_Click compares against to
            // decide what to persist.
            CurrentGtDirectory = ClientPaths.Instance.SampleDocumentsUpdatable;
            CurrentGspDirectory = ClientPaths.Instance.SavedProjectsUpdatable;

            // Proxy values are loaded after the directory defaults, reading the handler currently
            // attached to CommObject.
            SetProxyValues();

            // Runs after layout, so the window cannot shrink below its loaded height, and it keeps
            // at least 75 pixels more than its loaded width.
            MinHeight = ActualHeight;
            MinWidth = ActualWidth + 75;
        }


        private void ThemesComboB_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the first newly selected theme from the event arguments rather than from
            // SelectedItem.
            var appTheme = (AppTheme)e.AddedItems[0];
            if (ClientSettings.Instance.CurrentAppThemeName == appTheme.Name) return;
                // The style is applied before the new name is stored, pairing the selected theme
                // with the accent currently chosen in ColorComboB.
                ThemeManager.ChangeAppStyle(Application.Current, ColorComboB.SelectedItem as Accent, appTheme);
            ClientSettings.Instance.CurrentAppThemeName = appTheme.Name;
        }
        #endregion


        #region HelperMethods

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the check and the
            // call does not cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        private void ClearAll()
        {
            TxtIp.Text = "";
            TxtPort.Text = "";
            TxtUser.Text = "";
            TxtPass.Password = "";
            TxtDomain.Text = "";
            ChkAuthProxy.IsChecked = false;
            ChkUseProxy.IsChecked = false;

            // Also clears the documents directory text box, which the proxy sections do not touch.
            InMyDocumentsDir.Text = "";
        }

        private void DisableAuthSection()
        {
            TxtUser.IsEnabled = false;
            TxtPass.IsEnabled = false;
            TxtDomain.IsEnabled = false;

            // The grey background shows the disabled state; EnableAuthSection restores white.
            TxtUser.Background = Brushes.Gainsboro;
            TxtPass.Background = Brushes.Gainsboro;
            TxtDomain.Background = Brushes.Gainsboro;
        }

        private void DisableIpPortSection()
        {
            TxtIp.IsEnabled = false;
            TxtPort.IsEnabled = false;

            TxtIp.Background = Brushes.Gainsboro;
            TxtPort.Background = Brushes.Gainsboro;
        }

        private void EnableAuthSection()
        {
            TxtUser.IsEnabled = true;
            TxtPass.IsEnabled = true;
            TxtDomain.IsEnabled = true;

            TxtUser.Background = Brushes.White;
            TxtPass.Background = Brushes.White;
            TxtDomain.Background = Brushes.White;
        }

        private void EnableIpPortSection()
        {
            TxtIp.IsEnabled = true;
            TxtPort.IsEnabled = true;

            TxtIp.Background = Brushes.White;
            TxtPort.Background = Brushes.White;
        }


        private bool SaveProxyValues()
        {

            // Nothing is built or persisted unless every check in ValidateFields passes.
            if (ValidateFields())
            {
                // Port stays 0 when the box is blank, or not numeric with the proxy off. When the
                // proxy is on, ValidateFields has already rejected a blank or non-numeric port.
                long port = 0;
                if (!TxtPort.Text.Trim().IsBlank())
                    long.TryParse(TxtPort.Text, out port);

                bool useAuth = ChkAuthProxy.IsChecked != null && ChkAuthProxy.IsChecked.Value;
                bool useProxy = ChkUseProxy.IsChecked != null && ChkUseProxy.IsChecked.Value;

                // A new handler built from the trimmed inputs replaces the one on CommObject
                // before anything is persisted.
                CommObject.UserProxyDataHandler = new UserProxyDataHandler(useProxy, TxtIp.Text.Trim(), port, useAuth,
                                                                          TxtUser.Text.Trim(), TxtPass.Password.Trim(),
                                                                          TxtDomain.Text.Trim());

                // Any exception thrown while persisting propagates to btnSave_Click, which reports
                // it and keeps the window open.
                CommObject.UserProxyDataHandler.PersistUserProxyDataValues();
                return true;
            }

            return false;
        }

        private void SetProxyValues()
        {
            var proxyHandler = CommObject.UserProxyDataHandler;
            // With no handler attached, the proxy controls keep their XAML defaults.
            if (proxyHandler == null) return;

            ChkUseProxy.IsChecked = proxyHandler.UseProxy;
            ChkAuthProxy.IsChecked = proxyHandler.UseAuthentication;
            TxtIp.Text = proxyHandler.ProxyIp;
            // A stored port of 0 is shown as an empty box; a port of 8080 is shown as "8080".
            TxtPort.Text = proxyHandler.ProxyPort.ToString() == "0" ? "" : proxyHandler.ProxyPort.ToString();
            TxtUser.Text = proxyHandler.ProxyCredentialsUsername;
            TxtPass.Password = proxyHandler.ProxyCredentialsPassword;
            TxtDomain.Text = proxyHandler.ProxyDomain;

            // Enables and disables the sections to match the loaded checkbox states, so that proxy
            // on with authentication off leaves only the IP and port fields editable.
            if (proxyHandler.UseProxy)
            {
                EnableIpPortSection();
                if (!proxyHandler.UseAuthentication) DisableAuthSection();
                else EnableAuthSection();
            }
            else
            {
                DisableIpPortSection();
                DisableAuthSection();
            }

        }


        private void UpdateNewDirectoryPaths(string gsaveprojects = "", string mydocuments = "")
        {
            // Nothing is persisted when both paths are blank; otherwise both are passed on, and
            // one of them may be blank.
            if(gsaveprojects.IsBlank() && mydocuments.IsBlank()) return;
            FileIoHelper.PersistUserSelectedDirectoryAsync(gsaveprojects, mydocuments);
        }


        private bool ValidateFields()
        {
            const string validIpAddress = @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
            var validator = new Regex(validIpAddress);

            // IP and port are required only when the proxy is in use. Checks run in order and stop
            // at the first failure, which writes a message and focuses the field.
            if (ChkUseProxy.IsChecked != null && ChkUseProxy.IsChecked.Value)
            {
                if (TxtIp.Text.Trim().IsBlank())
                {
                    LblMessage.Content = "* " + GlobalRsrc.txtReqIp;
                    TxtIp.Focus();
                    return false;
                }
                if (!validator.IsMatch(TxtIp.Text.Trim()))
                {
                    LblMessage.Content = "* " + GlobalRsrc.txtFormatIp;
                    TxtIp.Focus();
                    return false;
                }

                if (TxtPort.Text.Trim().IsBlank())
                {
                    LblMessage.Content = "* " + GlobalRsrc.txtReqPort;
                    TxtPort.Focus();
                    return false;
                }

                long lngPort;
                // Uses long.TryParse with its default number styles, which reject non-digit text
                // such as "80a".
                if (!long.TryParse(TxtPort.Text, out lngPort))
                {
                    LblMessage.Content = "* " + GlobalRsrc.txtPortNum;
                    TxtPort.Focus();
                    return false;
                }

            }

            // Credential checks depend only on the authentication box, so username and password
            // are required even when the proxy box is unchecked.
            if (ChkAuthProxy.IsChecked != null && ChkAuthProxy.IsChecked.Value)
            {
                if (TxtUser.Text.Trim().IsBlank())
                {
                    LblMessage.Content = "* " + GlobalRsrc.txtReqUser;
                    TxtUser.Focus();
                    return false;
                }
                // The password is trimmed for this test, so a password of only spaces counts as
                // missing.
                if (TxtPass.Password.Trim().IsBlank())
                {
                    LblMessage.Content = "* " + GlobalRsrc.txtReqPass;
                    TxtPass.Focus();
                    return false;
                }
            }


            return true;
        }
        #endregion


    }
}
