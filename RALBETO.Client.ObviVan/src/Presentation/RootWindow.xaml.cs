/*
 * Provides the main shell window, whose `RootFrame` hosts the client's pages and whose header
 * shows the signed-in user, the client version and the server in use. A subscription to the client
 * settings keeps `IsDarkTheme` in step with the chosen app theme. On load it fills in the user
 * name (logging out if there is none) and picks the start page for a fresh sign-in. Each
 * navigation decides whether the trial panel and notification banner are visible, and the banner
 * text is fetched asynchronously. Logout hands the shared communication object to a new Login
 * window after blanking its credentials, then clears this window's test state and closes it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Notifications;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.Models.Enum;
using RALBETO.VC.Engine;

namespace RALBETO.Client.ObviVan.Presentation
{
    public partial class RootWindow
    {
        #region Properties

        /// <summary>
        /// A dependency property with a default of false, so XAML bindings are updated when the
        /// theme changes.
        /// </summary>
        public static readonly DependencyProperty IsDarkThemeProperty = DependencyProperty.Register("IsDarkTheme", typeof(bool), typeof(RootWindow), new PropertyMetadata(false));

        public string FullClientVersion { get; set; }

        public bool IsDarkTheme
        {
            get { return (bool)GetValue(IsDarkThemeProperty); }
            set { SetValue(IsDarkThemeProperty, value); }
        }

        #endregion Properties

        /// <summary>Initializes a new instance of the <see cref="RootWindow"/> class.</summary>
        public RootWindow()
        {
            FullClientVersion = ClientSettings.Instance.ClientId;
            // The subscription is removed again in OnGotoLogout and, for any other route, when the
            // window has closed.
            InitializeComponent(); ClientSettings.Instance.PropertyChanged += ClientSettings_OnPropertyChanged;
            // The window is its own DataContext, so its XAML binds to `IsDarkTheme` and
            // `FullClientVersion`.
            DataContext = this; FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
            // Shows the parent culture's native name, so "fr-FR" shows the name of the neutral
            // "fr" culture.
            ClientLangText.Text = ClientSettings.Instance.Culture.Parent.NativeName;
            ClientLangText.ToolTip = ClientSettings.Instance.Culture.Parent.NativeName;
        }

        private void ClientSettings_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only theme changes matter. The check is case-insensitive, e.g. "BaseDark" gives
            // true.
            if (e.PropertyName != "CurrentAppThemeName") { return; } IsDarkTheme = ClientSettings.Instance.CurrentAppThemeName.ToUpper().Contains("DARK");
        }

        #region Events

        /// <summary>Occurs when close cmd click.</summary>
        /// <param name="sender">  The sender</param>
        /// <param name="e">The e</param>
        private void CloseCmd_OnClick(object sender, RoutedEventArgs e) { OnGotoLogout(); }
        /// <summary>Method is called when drag cavas on mouse left button down.
        /// </summary>
        /// <param name="sender">  The sender</param>
        /// <param name="e">The e</param>
        private void DragCanvas_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the mouse-down is not processed further after the drag starts.
            DragMove(); e.Handled = true;
        }
        /// <summary>Occurs when frame grid on navigated.</summary>
        /// <param name="sender">  The sender</param>
        /// <param name="e">The e</param>
        private void FrameGrid_OnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                // The page's type name is compared in lower case. A null `Content` throws here and
                // the catch hides the trial panel.
                var viewName = RootFrame.Content.GetType().Name.ToLower();
                switch (viewName)
                {
                    case "savedtest":
                    case "accesscodes":
                        TrialStackP.Visibility = Visibility.Visible;
                        CheckNotifications();
                        break;

                    // On every other page both the trial panel and the banner are hidden.
                    default: TrialStackP.Visibility = Visibility.Hidden; MessageCtrlGrid.Visibility = Visibility.Hidden;
                        break;
                }
            }
            catch (Exception) { TrialStackP.Visibility = Visibility.Hidden; }
        }
        private void MainPanelWindow_OnClosed(object sender, System.EventArgs e)
        {
            // Removes the handler so the ClientSettings instance no longer holds a reference to
            // this closed window.
            ClientSettings.Instance.PropertyChanged -= ClientSettings_OnPropertyChanged;
        }

        private void MainPanelWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void MainPanelWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The user-name colour follows `ClientSettings.IsDarkTheme`, while the window's
            // `IsDarkTheme` is derived from the theme name.
            UserNameText.Foreground = ClientSettings.Instance.IsDarkTheme ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Black);
            IsDarkTheme = ClientSettings.Instance.CurrentAppThemeName.ToUpper().Contains("DARK");
            // If no user is signed in, `BindUser` logs out and closes this window, and
            // `SwitchServer` still runs afterwards.
            BindUser();
            SwitchServer();
        }
        private void MessageCtrlGrid_OnClick(object sender, RoutedEventArgs e)
        {
            MessageCtrlGrid.Visibility = Visibility.Hidden;
        }
        /// <summary>Method is called when trial stack p on mouse down.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">   The e</param>
        private void TrialStackP_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the trial panel switches to trial mode and clears any access code and test
            // before test selection opens.
            IsTrialTest = true; AccessCode = null;
            Test = null; UserTest = null;
            RootFrame.Navigate(new TestSelection());
        }

        private void txtHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the help address through the shell, then minimizes the client.
            System.Diagnostics.Process.Start(new ProcessStartInfo(ClientUri.Instance.UriHelp));
            WindowState = WindowState.Minimized;
        }

        #endregion Events

        /// <summary>
        /// Opens a review runner with the current test state; this window stays open.
        /// </summary>
        public void LaunchReviewTest()
        {
            var runner = new QuestionTestRunner()
            {
                IsTrialTest = IsTrialTest,
                IsNewTest = IsNewTest,
                UserSigned = UserSigned,
                Test = Test,
                UserTest = UserTest,
                CommObject = CommObject,
                IsReviewTest = true
            };
            runner.Show();
        }

        /// <summary>Method for Switch Server
        /// </summary>
        protected void SwitchServer()
        {
            if (ClientSettings.Instance.IsValidationTool)
            {
                ClientVersionText.Text = "ObviVan RALBETO Validation Tool V." + ClientSettings.Instance.ShortVersion;
                ClientVersionText.ToolTip = "ObviVan RALBETO Validation Tool V." + ClientSettings.Instance.ShortVersion;
            }
            else
            {
                ClientVersionText.Text = "v." + ClientSettings.Instance.ShortVersion;
                ClientVersionText.ToolTip = "v." + ClientSettings.Instance.ShortVersion;
            }

            // Without a communication object, the server label is left unset and no start page is
            // chosen.
            if (CommObject == null)
            {
                return;
            }

            switch (CommObject.Server)
            {
                // The live label sets only the text, while the other cases also set the tooltip.
                case EClientServer.Production:
                    ClientServerText.Text = @" LIVE";
                    break;
                case EClientServer.Mirror:
                    ClientServerText.Text = @" MIRROR";
                    ClientServerText.ToolTip = @" MIRROR";
                    break;
                default:
                    ClientServerText.Text = GlobalRsrc.txtInvalid;
                    ClientServerText.ToolTip = GlobalRsrc.txtInvalid;
                    break;
            }

            // Outside the validation tool, the window opened by a sign-in (no code or test carried
            // in) sends an existing access code straight to the access-code page; without one it
            // opens the home page, SavedTest, which moves on to AccessCodes when there is no saved
            // test. Windows opened later in a test keep the page they are given.
            var signIn = !ClientSettings.Instance.IsValidationTool && AccessCode == null && Test == null && UserTest == null;
            if (signIn && !CommObject.Code.IsBlank())
            {
                GotoAccessCodes();
            }
            else if (signIn && RootFrame.Content == null)
            {
                RootFrame.Navigate(new SavedTest());
            }
        }

        #region Methods

        /// <summary>  Method for Bind User
        /// </summary>
        private void BindUser() {
            if (UserSigned != null) {
                UserNameText.Text = UserSigned.Firstname + " " + UserSigned.Lastname; return; }
            // Without a signed user, a notice is shown and the user is logged out.
            MessageBox.Show(GlobalRsrc.txtNoUserSigned, "ObviVan RALBETO", MessageBoxButton.OK, MessageBoxImage.Information);
            OnGotoLogout();
        }

        /// <summary>Method for checking Notification messages</summary>
        private void CheckNotifications()
        {
            // `GetNotificationMessage` is async void, so errors after its first await do not reach
            // this catch; it handles them in its own catch.
            try { GetNotificationMessage(); }
            catch (Exception) { MessageCtrlGrid.Visibility = Visibility.Hidden; }
        }
        private async void GetNotificationMessage()
        {
            try
            {
                var message = await NotificationMessages.GetCurrentNotification(ClientSettings.Instance.Language, "home", CommObject.UserProxyDataHandler.Proxy);
                // A message carrying "visible=false" hides the banner instead of showing it.
                if (message.Contains("visible=false"))
                {
                    MessageCtrlGrid.Visibility = Visibility.Hidden;
                    return;
                }

                MessageCtrlGrid.Visibility = Visibility.Visible;
                MessageCtrl.BoundMessage = new BusinessLogic.Items.NotificationMessageItem(message, 3);
            }
            catch (Exception) { MessageCtrlGrid.Visibility = Visibility.Hidden; }
        }

        /// <summary>Method for go to access codes</summary>
        private void GotoAccessCodes() { RootFrame.Navigate(new AccessCodes()); }

        /// <summary>Method for Logout</summary>
        private void OnGotoLogout()
        {
            // Unsubscribed here as well as in the Closed handler; removing a handler that is
            // already gone has no effect.
            ClientSettings.Instance.PropertyChanged -= ClientSettings_OnPropertyChanged;

            var login = new Login
            {
                CommObject = CommObject
            };
            // The same communication object is reused by Login, so its test id, code and
            // credentials are reset before that window is shown.
            login.CommObject.TestID = 0;
            login.CommObject.Code = string.Empty;
            login.CommObject.Username = string.Empty;
            login.CommObject.Password = string.Empty;
            login.Show();
            // This window's references are cleared only after Login has taken the communication
            // object.
            CommObject = null; UserSigned = null;
            UserTest = null; Test = null;
            IsNewTest = false; Close();
        }

        #endregion Methods
    }
}
