/*
 * Runs the sign-in window for two modes, chosen by ClientSettings.Instance.IsValidationTool. When
 * the window loads, it shows a login notification (client mode only) and fills the culture picker.
 * It then checks for an update and calls SwitchServer, which sets the footer text and may sign in
 * automatically with the credentials stored on CommObject. A click on the sign-in button goes
 * through OnValidate: the validation-tool path uses OnSignInVt and opens VToolQuestionsSelection,
 * and the client path uses ClientValidateDb and OnSignIn and opens RootWindow. In both paths
 * UserSigned and CommObject are handed to the next window. IsUpdateRequired, set by
 * ProcessCheckUpdateResults, both blocks sign-in and decides whether LaunchUpdate ends the
 * application.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using ObviVan.Services.Data.Response;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.BusinessLogic.Notifications;
using RALBETO.Client.ObviVan.Controls;
using RALBETO.Client.ObviVan.Presentation;
using RALBETO.Client.ObviVan.PresentationVt;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    ///     Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : WindowBase
    {
        #region Fields

        /// <summary>
        /// Backing dependency property for IsDarkTheme, default false. Because DataContext is the
        /// window itself, XAML bindings follow it when WinLogin_Loaded or
        /// ClientSettings_OnPropertyChanged copies the theme flag from the settings.
        /// </summary>
        public static readonly DependencyProperty IsDarkThemeProperty = DependencyProperty.Register("IsDarkTheme",
            typeof (bool), typeof (Login), new PropertyMetadata(false));

        /// <summary>
        /// OnSignIn sends this value as the client address when
        /// ClientSettings.Instance.IpAddressFromService is blank.
        /// </summary>
        public string _defaultIpAddress = "192.168.1.9";
        /// <summary>
        /// The only write to this field is in OptionsCmd_OnMouseDown, which sets it to null after
        /// the options dialog is accepted.
        /// </summary>
        private IAuthenticationRepository _authenticationContext;
        private readonly ILog _logger = LogManager.GetLogger(typeof (Login));
        /// <summary>
        /// A readonly field that neither its declaration nor the constructor assigns, so it stays
        /// null and ValidationToolContext builds a repository on every read.
        /// </summary>
        private readonly IValidationToolRespository _validationToolContext;

        private readonly IRalbetoRepository _ralbetoContext;

        #endregion Fields

        #region Constructors

        public Login()
        {
            _logger.LogI("Login ctor entered");

            // Set before InitializeComponent and DataContext, so the first binding pass already
            // sees the client id. The property has no change notification of its own.
            FullClientVersion = ClientSettings.Instance.ClientId;

            InitializeComponent();
            // Makes the window its own binding source, so XAML can bind to IsDarkTheme,
            // FullClientVersion and the other public properties.
            DataContext = this;

            // The settings object is a singleton that outlives this window, so Login_OnClosing
            // removes this handler again.
            ClientSettings.Instance.PropertyChanged += ClientSettings_OnPropertyChanged;
            // Stays hidden until ProcessCheckUpdateResults finds a "u" element in the update
            // response.
            UpdateCanvas.Visibility = Visibility.Hidden;

            // The stored setting is cast straight to the WPF FlowDirection enum, and it is applied
            // only here, at construction.
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
        }

        #endregion Constructors

        #region Properties

        [Obsolete(
            "Dont use this as it uses allready created singleton. If we new up on sign in, then if proxy has been changed, proxy instance will get created"
            )]
        public IAuthenticationRepository AuthenticationContext
        {
            // Returns the field when it is set. Otherwise it creates a new repository from the
            // proxy currently held by CommObject.UserProxyDataHandler. OnSignIn does not use this
            // property and creates its own repository.
            get
            {
                return _authenticationContext ??
                       RepositoryFactory.Instance.CreateAuthenticationRepository(this.CommObject.UserProxyDataHandler.Proxy);
            }
        }

        public IRalbetoRepository RalbetoContext
        {
            get
            {
                // Nothing assigns _ralbetoContext, so each read builds a repository from the current
                // proxy.
                return _ralbetoContext ??
                       RepositoryFactory.Instance.CreateRalbetoRepository(this.CommObject.UserProxyDataHandler.Proxy);
            } 
        }

        public IValidationToolRespository ValidationToolContext
        {
            // Used by OnSignInVt. Because the field is always null, each call gets a repository
            // built from the proxy that is current at that moment.
            get
            {
                return _validationToolContext ??
                       RepositoryFactory.Instance.CreateValidationToolRepository(this.CommObject.UserProxyDataHandler.Proxy);
            }
        }

        public string FullClientVersion { get; set; }

        public bool IsDarkTheme
        {
            get { return (bool) GetValue(IsDarkThemeProperty); }
            set { SetValue(IsDarkThemeProperty, value); }
        }

        /// <summary>
        /// Written only by ProcessCheckUpdateResults and false by default, so a failed or empty
        /// update check leaves sign-in allowed. SwitchServer reads it to skip auto sign-in, and
        /// LaunchUpdate reads it to decide whether to shut down.
        /// </summary>
        public bool IsUpdateRequired { get; set; }

        #endregion Properties

        #region Methods

        protected void LaunchUpdate()
        {
            // Update.exe is looked up in the application base directory, not in the current
            // working directory.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update.exe");
            if (File.Exists(path))
            {
                // After starting the updater, the window closes and the whole application shuts
                // down.
                Process.Start(path);
                Close();
                Application.Current.Shutdown();
            }
            else
            {
                // When the updater is missing, the user is told so. The application is ended only
                // for a required update; for an optional one the user stays on the login window.
                DialogFactory.CreateMessageDialogOk(GlobalRsrc.Login_LaunchUpdate_ForceUpdateString).ShowDialog();

                if (IsUpdateRequired)
                {
                    Close();
                    Application.Current.Shutdown();
                }
            }
        }

        protected async Task SearchUpdateAsync()
        {
            var clientId =  ClientSettings.Instance.ClientId;
            // The dots are removed before the version is sent, so for example "2.1.3" becomes
            // "213".
            var clientVersion =  ClientSettings.Instance.Version.Replace(".", "");

#pragma warning disable
            // GetUpdateData never returns null. On any failure it returns an empty "Update"
            // element, which ProcessCheckUpdateResults ignores because it has no "u" child.
            var result = await GetUpdateData(clientId, clientVersion);
            ProcessCheckUpdateResults(result);
#pragma warning restore
        }

        /// <summary>
        /// An async void method called without await from WinLogin_Loaded. It sets the footer from
        /// the server kind and then tries auto sign-in. Live shows ShortVersion, Mirror shows the
        /// full Version, and any other value is marked INVALID.
        /// </summary>
        protected async void SwitchServer()
        {
            // With no CommObject, neither the footer nor auto sign-in is touched.
            if (CommObject != null)
            {
                if (ClientSettings.Instance.IsValidationTool)
                {
                    if (CommObject.Server == EClientServer.Live)
                        VersionText.Text = GlobalRsrc.SwitchServer_ValidationTool_FooterString +
                                           ClientSettings.Instance.ShortVersion.ToUpper() + " LIVE";
                    else if (CommObject.Server == EClientServer.Mirror)
                        VersionText.Text = GlobalRsrc.SwitchServer_ValidationTool_FooterString +
                                           ClientSettings.Instance.Version.ToUpper() + " MIRROR";
                    else
                        VersionText.Text = GlobalRsrc.SwitchServer_Ralbeto_FooterString
                                           + ClientSettings.Instance.Version + " INVALID";

                    // if we have stored credentials and no required update blocks sign-in
                    if (!IsUpdateRequired && !CommObject.Username.IsBlank() && !CommObject.Password.IsBlank())
                        VToolValidateDb(CommObject.Username.Trim(), CommObject.Password.Trim());

                    // In validation-tool mode the message area is shown whether or not auto
                    // sign-in was attempted.
                    MessageGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    if (CommObject.Server == EClientServer.Live)
                        VersionText.Text = GlobalRsrc.SwitchServer_Ralbeto_FooterString
                                           + ClientSettings.Instance.ShortVersion + " " +
                                           ClientSettings.Instance.Culture.Parent.NativeName.ToUpper();
                    else if (CommObject.Server == EClientServer.Mirror)
                        VersionText.Text = GlobalRsrc.SwitchServer_Ralbeto_FooterString
                                           + ClientSettings.Instance.Version + " MIRROR" +
                                           ClientSettings.Instance.Culture.Parent.NativeName.ToUpper();
                    else
                        VersionText.Text = GlobalRsrc.SwitchServer_Ralbeto_FooterString
                                           + ClientSettings.Instance.Version + " INVALID " +
                                           ClientSettings.Instance.Culture.Parent.NativeName.ToUpper();

                    // Auto sign-in runs only when both a username and a password were stored and
                    // no required update blocks sign-in; otherwise the window waits for typed input.
                    if (!IsUpdateRequired && !CommObject.Username.IsBlank() && !CommObject.Password.IsBlank())
                    {
                        string userName;
                        string password;
                        try
                        {
                            // Both stored values must decrypt. If either call throws, both are
                            // cleared, and the code falls through to the branch that tries the
                            // stored strings unchanged.
                            userName = Encryption.DecryptLogin(CommObject.Username.Trim());
                            password = Encryption.DecryptLogin(CommObject.Password.Trim());
                        }
                        catch (Exception)
                        {
                            userName = string.Empty;
                            password = string.Empty;
                        }

                        if (!userName.IsBlank() && !password.IsBlank())
#pragma warning disable
                        {
                            // The progress indicator is shown and the info image hidden while the
                            // service calls run.
                            MessageGrid.Visibility = Visibility.Visible;
                            ProgressViewB.Visibility = Visibility.Visible;
                            InfoImg.Visibility = Visibility.Hidden;

                            // try the decrypted credentials first
                            if (await ClientValidateDb(userName.Trim(), password.Trim()))
                            {
                                // UserSigned was set inside ClientValidateDb and is passed on with
                                // CommObject. The next window is shown before this one closes.
                                new RootWindow {UserSigned = UserSigned, CommObject = CommObject}.Show();
                                Close();
                            }
                            else if (!await ClientValidateDb(CommObject.Username.Trim(), CommObject.Password.Trim()))
                            {
                                // Reached only when both the decrypted and the stored forms are
                                // rejected. ClientValidateDb returns false after an exception too,
                                // so the second attempt still runs after a failed first one.
                                ProgressViewB.Visibility = Visibility.Hidden;
                                InfoImg.Visibility = Visibility.Visible;
                                LoginMsgLabel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                new RootWindow {UserSigned = UserSigned, CommObject = CommObject}.Show();
                                Close();
                            }
                        }
                        else
                        {
                            // The stored values are passed here without Trim, unlike the other
                            // calls.
                            if (await ClientValidateDb(CommObject.Username, CommObject.Password))
                            {
                                new RootWindow {UserSigned = UserSigned, CommObject = CommObject}.Show();
                                Close();
                            }
                            else
                            {
                                ProgressViewB.Visibility = Visibility.Hidden;
                                InfoImg.Visibility = Visibility.Visible;
                                LoginMsgLabel.Visibility = Visibility.Visible;
                            }
                        }
#pragma warning restore
                    }
                }
            }
        }

        private async Task<bool> ClientValidateDb(string username, string password)
        {
            // Get login credentials
            try
            {
                // UserSigned is overwritten on every attempt, even when the result is null or has
                // no id, so it always reflects the last attempt.
                UserSigned = await OnSignIn(username, password,
                    ClientSettings.Instance.Language, ClientSettings.Instance.Version);

                // Success means a non-null user with an Id above 0. For example, a response whose
                // Data carries Id 0 gives false.
                if ((UserSigned != null) && (UserSigned.Id > 0)) return true;
            }
            catch (Exception ex)
            {
                // Exceptions rethrown by OnSignIn end here. They are logged and shown in a modal
                // dialog, so callers only ever see true or false.
                _logger.Error(GlobalRsrc.Login_ClientValidateDb_SignInErrorString, ex);
                DialogFactory.CreateErrorDialog(
                    GlobalRsrc.Login_ClientValidateDb_SignInErrorString, ex, "0099", true).ShowDialog();
            }

            return false;
        }

        
        /// <summary>
        /// Async void, so callers such as OnValidate and SwitchServer continue before sign-in
        /// finishes and cannot catch its errors. OnSignInVt handles its own exceptions and returns
        /// null instead.
        /// </summary>
        public async void VToolValidateDb(string username, string password)
        {
            UserSigned = await OnSignInVt(username, password);

            // For the validation tool, a non-blank Username on the result counts as success. No id
            // is checked, because OnSignInVt builds the user without one.
            if ((UserSigned != null) && !UserSigned.Username.IsBlank())
            {
                new VToolQuestionsSelection {UserSigned = UserSigned, CommObject = CommObject}.Show();
                Close();
            }
            else
            {
                InfoImg.Visibility = Visibility.Visible;
                LoginMsgLabel.Visibility = Visibility.Visible;
            }
        }

        private void CheckSystemCmd_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the SystemCheck window closes. The login window is hidden
            // only for that time and then shown again.
            Visibility = Visibility.Hidden;
            new SystemCheck().ShowDialog();
            Visibility = Visibility.Visible;
        }

        private void ClientSettings_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Of all the settings changes, only IsDarkTheme is reacted to. Everything else raised
            // by the singleton is ignored.
            if (propertyChangedEventArgs.PropertyName == "IsDarkTheme")
            {
                IsDarkTheme = ClientSettings.Instance.IsDarkTheme;
            }
        }

        private void CloseButtonBorder_OnMouseDown(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this window.
            Application.Current.Shutdown();
        }

        private void Cultures_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedCultureInfo = Cultures.SelectedItem as CultureInfo;

            // A null selection, or the language already active, is ignored. The second case also
            // covers the selection that WinLogin_Loaded makes when it fills the list, so loading
            // does not reload resources.
            if ((selectedCultureInfo == null) || (selectedCultureInfo.Name == ClientSettings.Instance.Language)) return;

            ResourceManagerService.ChangeLocale(selectedCultureInfo);
            // The language is saved in settings before FullClientVersion is read again from
            // ClientId.
            ClientSettings.Instance.SetLanguage(selectedCultureInfo.Name);
            FullClientVersion = ClientSettings.Instance.ClientId;
            // Right-to-left is chosen by a substring test on the culture name. For example,
            // "ar-SA" gives true and "en-US" gives false.
            ClientSettings.Instance.SetRtl(selectedCultureInfo.Name.Contains("ar"));

            // GlobalRsrc is registered again, and the locale is switched a second time to the
            // Culture the settings now report, after SetLanguage.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);
        }

        private void DoUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            LaunchUpdate();
        }

        private void DragCanvas_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove blocks while the left button is held. Marking the event handled keeps it
            // from reaching parent elements.
            DragMove();
            e.Handled = true;
        }

        private void ForgotPasswordHyperLink_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            GotoRequestedUrl(Models.Enum.EUrl.ForgotPassword);
        }

        /// <summary>
        /// GetUpdateData
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientVersion"></param>
        /// <returns></returns>
        private async Task<XElement> GetUpdateData(string clientId, string clientVersion)
        {
            // Any exception, a null result or a null Data falls through to an empty "Update"
            // element, so callers never get null.
            try
            {
                var result = await RalbetoContext.SearchUpdateAsync(clientId, clientVersion);
                if (result?.Data != null)
                {
                    return result.Data;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Login.GetUpdateData()", ex);
            }
            return new XElement("Update");
        }

        /// <summary>
        /// Started without await from WinLogin_Loaded, in client mode only. A message containing
        /// "visible=false" anywhere hides the notification area. Any failure, including a null
        /// message hitting Contains, also collapses it.
        /// </summary>
        private async void GetNotificationMessage()
        {
            try
            {
                var message =
                    await
                        NotificationMessages.GetCurrentNotification(ClientSettings.Instance.Language, "login",
                            this.CommObject.UserProxyDataHandler.Proxy);

                if (message.Contains("visible=false"))
                {
                    NotificationGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    NotificationGrid.Visibility = Visibility.Visible;
                    MessageControl.BoundMessage = new NotificationMessageItem(message, 3);
                }
            }
            catch (Exception)
            {
                NotificationGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void GotoRequestedUrl(EUrl url)
        {
            string address;
            // SignUp and ForgotPassword each have their own URI. Every other EUrl value opens the
            // home URI.
            switch (url)
            {
                case EUrl.SignUp:
                    address = ClientUri.Instance.UriSigninUp;
                    break;
                case EUrl.ForgotPassword:
                    address = ClientUri.Instance.UriForgotPass;
                    break;
                default:
                    address = ClientUri.Instance.UriHome;
                    break;
            }

            // The address is handed to the shell through ProcessStartInfo, and then the login
            // window is minimized.
            Process.Start(new ProcessStartInfo(address));
            WindowState = WindowState.Minimized;
        }

        private void Login_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removes the handler added in the constructor, so the settings singleton no longer
            // calls into a closed window.
            ClientSettings.Instance.PropertyChanged -= ClientSettings_OnPropertyChanged;
        }

        private void MoreInfoCmd_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the support page URI through the shell. Unlike GotoRequestedUrl, the window is
            // not minimized.
            Process.Start(new ProcessStartInfo(ClientUri.Instance.UriObviVanSupportPage));
        }

        private void OptionsCmd_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The theme and accent names are recorded before the dialog so that only values that
            // actually changed are saved afterwards.
            var origAppThemeName = ClientSettings.Instance.CurrentAppThemeName;
            var origAccentColorName = ClientSettings.Instance.CurrentAccentColorName;

            var optionsScreen = new Options {Owner = this, CommObject = CommObject};
            var shown = optionsScreen.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true DialogResult counts as
            // accepted.
            if (shown.HasValue && optionsScreen.DialogResult == true)
            {
                // Clearing the field makes AuthenticationContext build a new repository from
                // whatever proxy the options dialog left in place.
                _authenticationContext = null;

                if (origAppThemeName != ClientSettings.Instance.CurrentAppThemeName)
                    FileIoHelper.PersistUserAppThemeAsync(ClientSettings.Instance.CurrentAppThemeName);
                if (origAccentColorName != ClientSettings.Instance.CurrentAccentColorName)
                    FileIoHelper.PersistUserAccentColorAsync(ClientSettings.Instance.CurrentAccentColorName);
            }

            e.Handled = true;
        }

        private async Task<UserSigned> OnSignIn(string username, string password, string clientLang,
            string clientVersion)
        {
            try
            {
                var ipAddress = ClientSettings.Instance.IpAddressFromService;
                if (ipAddress.IsBlank())
                {
                    // An empty service-supplied address is replaced by _defaultIpAddress before
                    // the request.
                    ipAddress = _defaultIpAddress;
                }

                // Request authentication from web service
                var authenticationRepository =
                    RepositoryFactory.Instance.CreateAuthenticationRepository(
                        CommObject.UserProxyDataHandler.Proxy);
                // A new repository is built from CommObject's current proxy on each attempt, so
                // proxy changes made in Options apply at once.
                var signedResponse =
                    await
                        authenticationRepository.AuthenticateStudent(username, password, ipAddress, clientVersion,
                            clientLang);

                if (signedResponse != null)
                {
                    // The UserSigned keeps the username and password exactly as passed in, which
                    // may be the decrypted or the stored form chosen by SwitchServer.
                    if (signedResponse.Data != null)
                        return new UserSigned(signedResponse.Data.Id, signedResponse.Data.Guid,
                            signedResponse.Data.FirstName,
                            signedResponse.Data.LastName, username, password);

                    // Message.Success below 1 (a failed request, without Data) shows a non-modal
                    // error dialog, with the exception when one is attached; the method still
                    // returns null.
                    if ((signedResponse.Message != null) && (signedResponse.Message.Success < 1))
                    {
                        if (signedResponse.Message.Exception != null)
                        {
                            DialogFactory.CreateErrorDialog(
                                signedResponse.Message.MessageSuccess, signedResponse.Message.Exception, "0000", true).Show();
                        }
                        else
                        {
                            DialogFactory.CreateErrorDialog(signedResponse.Message.MessageSuccess, "0000", false).Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrown so ClientValidateDb shows its sign-in error dialog.
                _logger.Error("OnSignIn", ex);
                throw;
            }

            // Reached for a null response, or for a response without Data. In both cases
            // ClientValidateDb treats the attempt as failed.
            return null;
        }

        private async Task<UserSigned> OnSignInVt(string username, string password)
        {
            try
            {
                // The service result is the tester model, read directly without a wrapper.
                var response = await ValidationToolContext.AuthenticateTester(username, password);

                /**
                 * If the login failes. The web service will return a model without an email address
                 */
                if ((response != null) && (!response.EmailAddress.IsBlank()))
                {
                    // Built from names and credentials only, with no id. CanUpdate is passed
                    // through SetUpdatePermission.
                    var signedModel = new UserSigned(response.FirstName, response.LastName, username, password);
                    signedModel.SetUpdatePermission(response.CanUpdate);
                    return signedModel;
                }
            }
            catch (CommunicationException commEx)
            {
                // CommunicationException is caught before the general Exception, so service
                // transport failures get their own message and code. Both cases show a modal
                // dialog and return null.
                _logger.Error("OnSignInVt", commEx);
                DialogFactory.CreateErrorDialog(GlobalRsrc.txtCommunicationError, commEx, "0100", true).ShowDialog();
            }
            catch (Exception e)
            {
                _logger.Error("OnSignInVt", e);
                DialogFactory.CreateErrorDialog(GlobalRsrc.txtClientError, e, "SE:0001", true).ShowDialog();
            }

            return null;
        }

        /// <summary>
        ///     Validate user credentials.
        /// </summary>
        private async void OnValidate()
        {
            // Blank input fails at once, with no service call. The progress indicator that
            // SignInCmd_OnClick showed is hidden again.
            if (UsernameInput.Text.IsBlank() || PasswordInput.Password.IsBlank())
            {
                ProgressViewB.Visibility = Visibility.Hidden;
                InfoImg.Visibility = Visibility.Visible;
                LoginMsgLabel.Visibility = Visibility.Visible;
            }
            else
            {
                try
                {
                    if (ClientSettings.Instance.IsValidationTool)
                    {
                        // Fire and forget: VToolValidateDb is async void, so this branch returns
                        // at once and the window changes later.
                        VToolValidateDb(UsernameInput.Text.Trim(), PasswordInput.Password.Trim());
                    }
                    else
                    {
#pragma warning disable
                        // Input is trimmed before it is sent. On success ClientValidateDb has
                        // already set UserSigned for RootWindow.
                        if (await ClientValidateDb(UsernameInput.Text.Trim(), PasswordInput.Password.Trim()))
                        {
                            new RootWindow {UserSigned = UserSigned, CommObject = CommObject}.Show();
                            Close();
                        }
                        else
                        {
                            ProgressViewB.Visibility = Visibility.Hidden;
                            InfoImg.Visibility = Visibility.Visible;
                            LoginMsgLabel.Visibility = Visibility.Visible;
                        }
#pragma warning restore
                    }
                }
                catch (Exception e)
                {
                    // ClientValidateDb handles its own errors, so this catch covers what is thrown
                    // around that call, such as while opening RootWindow.
                    _logger.Error("OnValidateDbAsync() failed", e);
                    DialogFactory.CreateErrorDialog(
                        GlobalRsrc.Login_OnValidate_CredentailsError, e, "65465", true).ShowDialog();

                    ProgressViewB.Visibility = Visibility.Hidden;
                    InfoImg.Visibility = Visibility.Visible;
                    LoginMsgLabel.Visibility = Visibility.Visible;
                }
            }   
        }

        private void ProcessCheckUpdateResults(XElement result)
        {
            var message = new StringBuilder();

            // Only the first "u" child is read. Without one, the update area stays hidden and
            // IsUpdateRequired keeps its current value.
            if ((result != null) && (result.Element("u") != null))
            {
                var urlElement = result.Element("u");
                if ((urlElement != null) && urlElement.HasAttributes)
                {
                    // Any attribute that is missing shows as "N/A". For example, a "u" element
                    // with only Version="5" and IsRequired="1" gives the lines "Version: 5",
                    // "Released: N/A" and "N/A", and the update is marked required.
                    var version = "N/A";
                    var released = "N/A";
                    var description = "N/A";

                    var versionAttribute = urlElement.Attribute("Version");
                    var releasedAttribute = urlElement.Attribute("Released");
                    var descriptionAttribute = urlElement.Attribute("Description");

                    if (versionAttribute != null)
                    {
                        version = versionAttribute.Value;
                    }
                    if (releasedAttribute != null)
                    {
                        released = releasedAttribute.Value;
                    }
                    if (descriptionAttribute != null)
                    {
                        description = descriptionAttribute.Value;
                    }

                    message.AppendLine("Version: " + version);
                    message.AppendLine("Released: " + released);
                    message.AppendLine(description);


                    // Any IsRequired value other than "0" makes the update required, for example
                    // "1" or "true". An absent attribute makes it optional.
                    if ((urlElement.Attribute("IsRequired") != null) &&
                        (urlElement.Attribute("IsRequired").Value != "0"))
                    {
                        IsUpdateRequired = true;
                        // Disabling the button blocks manual sign-in. Auto sign-in in SwitchServer
                        // checks IsUpdateRequired instead.
                        SignInCmd.IsEnabled = false;
                        UpdateIsReqText.Text = "Required";
                    }
                    else
                    {
                        IsUpdateRequired = false;
                        SignInCmd.IsEnabled = true;
                        UpdateIsReqText.Text = "Optional";
                    }
                }

                // If "u" has no attributes, the area is still shown but with empty text, and the
                // required flag and button stay as they were.
                UpdateCanvas.Visibility = Visibility.Visible;
                UpdateDescriptionText.Text = message.ToString().Trim();
            }
        }

        private void ProgressViewB_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // InfoImg is the opposite of the progress indicator, but only for Hidden. A Collapsed
            // indicator counts as not hidden, so InfoImg is hidden too.
            InfoImg.Visibility = ((Viewbox) sender).Visibility == Visibility.Hidden
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        private void SignInCmd_OnClick(object sender, RoutedEventArgs e)
        {
            // The progress indicator is shown before OnValidate runs. The validation paths hide it
            // again when a check fails.
            ProgressViewB.Visibility = Visibility.Visible;
            try
            {
                OnValidate();
            }
            catch (Exception ex)
            {
                _logger.LogE("An error occured while attempting to validate user.", ex);
            }
        }

        private void SignupHyperLink_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            GotoRequestedUrl(Models.Enum.EUrl.SignUp);
        }

        private async void WinLogin_Loaded(object sender, RoutedEventArgs e)
        {
            // The login notification is fetched only outside validation-tool mode, and it runs
            // alongside the rest of the load.
            if (!ClientSettings.Instance.IsValidationTool)
                GetNotificationMessage();

            IsDarkTheme = ClientSettings.Instance.IsDarkTheme;

            // The culture picker stays disabled and hidden unless culture change is allowed and a
            // list of supported cultures exists.
            if (ClientSettings.Instance.AllowCultureChange && ClientSettings.Instance.SupportedCultures != null)
            {
                var supportedCultures = ClientSettings.Instance.SupportedCultures;

                Cultures.ItemsSource = supportedCultures;
                Cultures.DisplayMemberPath = "DisplayName";
                // Selecting the current language raises SelectionChanged, but
                // Cultures_OnSelectionChanged returns early because the names match.
                Cultures.SelectedIndex =
                    supportedCultures.IndexOf(
                        supportedCultures.FirstOrDefault(
                            ci => ci.Name == ClientSettings.Instance.Language));

                Cultures.IsEnabled = true;
                Cultures.Visibility = Visibility.Visible;
            }
            // The window is brought to the front and restored, and focus is put on the username
            // box before the update check starts.
            Activate();
            WindowState = WindowState.Normal;
            UsernameInput.Focus();

            // The update check is awaited before SwitchServer so a required update can disable
            // SignInCmd and, through IsUpdateRequired, the auto sign-in with stored credentials.
            await SearchUpdateAsync();
            SwitchServer();
        }

#endregion Methods
    }
}
