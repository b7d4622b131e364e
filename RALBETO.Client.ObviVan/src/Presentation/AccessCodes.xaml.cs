/*
 * Shows a user's activated access codes and saved-test and code counts, and hosts an activation
 * control whose validated code leads to test selection. On load it prepares the activation
 * control's bound item, awaits the statistics and then the code list, focuses the code box, and
 * finally validates any code already held by the root window's communication object. Repositories
 * come from the optional constructor arguments or, when those are null, from RepositoryFactory
 * using the root window's proxy. Choosing a listed code and passing activation both set
 * RootWnd.AccessCode before navigating to TestSelection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using log4net.Util;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.Resources;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    ///     Interaction logic for AccessCodes.xaml
    /// </summary>
    public partial class AccessCodes : PageBase
    {
        #region Fields

        private readonly IAccessCodeRepository _accessCodeContext;
        private readonly ILog _logger;
        private readonly IRalbetoRepository _ralbetoContext;

        #endregion

        #region Constructors and Destructors

        public AccessCodes()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(AccessCodeRepository));
            InitializeComponent();

            this.FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
            // Registered in the parameterless constructor, which the other constructor chains to,
            // so the GoForwardEvent handler is attached however the page is built.
            ActivateAccessCodeCtrl.AddHandler(RALBETO.Client.ObviVan.Controls.AccessCodeControl.GoForwardEvent, new RoutedEventHandler(GotoTestSelection));
        }

        /// <summary>
        /// The chained this() runs first, so InitializeComponent and the handler hookup are done
        /// before the repositories are stored. Null arguments leave the fields null, and the
        /// properties below then fall back to the factory.
        /// </summary>
        public AccessCodes(IAccessCodeRepository accessCodeRepository = null, IRalbetoRepository ralbetoRepository = null) : this()
        {
            _accessCodeContext = accessCodeRepository;
            _ralbetoContext = ralbetoRepository;
        }

        #endregion

        #region Public Properties

        public IAccessCodeRepository AccessCodeContext
        {
            get
            {
                // Nothing is cached: when no repository was injected, each read of this property
                // asks the factory for a new one built on the current proxy.
                return _accessCodeContext ?? RepositoryFactory.Instance.CreateAccessCodeRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy);
            }
        }

        public IRalbetoRepository RalbetoContext
        {
            get
            {
                return _ralbetoContext ?? RepositoryFactory.Instance.CreateRalbetoRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy);
            }
        }

        #endregion

        #region Event Methods

        private void AccessCodeItem_BtnGoClick(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if the sender is not an AccessCodeItemControl, while a
            // DataContext that is not an AccessCodeItem only leaves the page unchanged.
            Controls.AccessCodeItemControl currItem = (Controls.AccessCodeItemControl)sender;
            AccessCodeItem currAccessCode = currItem.DataContext as AccessCodeItem;
            if (currAccessCode != null)
            {
                RootWnd.AccessCode = new AccessCode(currAccessCode.Id, currAccessCode.AccessCode);
                // The chosen code's ADA flag goes into the global ClientSettings before
                // navigating, so it applies to the pages that follow.
                ClientSettings.Instance.IsAdaEnabled = currAccessCode.IsAda;
                RootWnd.RootFrame.Navigate(new TestSelection());
            }
        }

        /// <summary>
        /// This is an async void handler, so the steps run in order across awaits. The bound item
        /// must exist before SwitchServer, because SwitchServer and OnValidateCode do nothing to a
        /// null BoundCode.
        /// </summary>
        private async void AccessCodesPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            ShowTitleHideLogo();

            InitializeActivateAccessCodeControl();
            
            await GetUserStatistics();

            await GetActivatedAccessCodes();

            ActivateAccessCodeCtrl.TxtCode.Focus();

            SwitchServer();
        }

        private void AccessCodesPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The Activate button uses the same validation path as a code passed in through
        /// SwitchServer.
        /// </summary>
        private void BtnActivateClick(object sender, RoutedEventArgs e)
        {
            OnValidateCode();
        }

        private void GotoTestSelection(object sender, RoutedEventArgs e)
        {
            // Navigation happens only when the bound code's MessageId is "#VC000". Any other id, or none,
            // leaves the page in place, but the routed event is still marked handled.
            if ("#VC000".Equals(ActivateAccessCodeCtrl.BoundCode.MessageId))
            {
                RootWnd.AccessCode = new AccessCode(ActivateAccessCodeCtrl.BoundCode.Id, ActivateAccessCodeCtrl.BoundCode.AccessCode);
                RootWnd.RootFrame.Navigate(new TestSelection());
            }

            e.Handled = true;
        }

        /// <summary>
        /// Clicking the saved-tests panel opens the SavedTest page in the root frame.
        /// </summary>
        private void SavedTestsStackP_MouseDown(object sender, MouseEventArgs e)
        {
            RootWnd.RootFrame.Navigate(new SavedTest());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs only when the communication object holds a non-blank code. That code is copied into
        /// the activation control's bound item and then validated as if the user had typed it.
        /// </summary>
        protected void SwitchServer()
        {
            if (RootWnd != null && RootWnd.CommObject != null)
            {
                if (!RootWnd.CommObject.Code.IsBlank())
                {
                    if (ActivateAccessCodeCtrl != null && ActivateAccessCodeCtrl.BoundCode != null)
                    {
                        ActivateAccessCodeCtrl.BoundCode.Message = GlobalRsrc.txtValidateCode;
                        ActivateAccessCodeCtrl.BoundCode.AccessCode = RootWnd.CommObject.Code;
                    }

                    // Validate access code in activation control
                    OnValidateCode();
                }
            }
        }

        /// <summary>
        /// Each "code" child element becomes one AccessCodeItem, its values read in constructor
        /// order, with UserId taken from the page rather than the XML. A null response leaves
        /// ItemsSource untouched.
        /// </summary>
        private async Task<bool> GetActivatedAccessCodes()
        {
            try
            {
                XmlDataResponse response = await this.AccessCodeContext.GetActivatedCodes(UserId);
                if (response != null)
                {
                    var codes = response.Data.Elements("code")
                        .Select(item => new AccessCodeItem(
                           item.Element("codeId").GetValue<long>(),
                           item.Element("userCodeId").GetValue<long>(),
                           UserId,
                           (string)item.Element("code"),
                           item.Element("typeCodeId").GetValue<short>(),
                           item.Element("mode").GetValue<short>(),
                           item.Element("isAssociate").GetValue<short>(),
                           item.Element("reviewResults").GetValue<short>(),
                           (string)item.Element("ucExpirationDate"),
                           item.Element("userCodeAvailable").GetValue<int>(),
                           item.Element("userCodeUsed").GetValue<int>(),
                           item.Element("assocProdId").GetValue<long>(),
                           item.Element("isProctor").GetValue<short>(),
                           item.Element("isADA").GetValue<bool>()));

                    AccessCodeItemsCtrl.ItemsSource = new ObservableCollection<AccessCodeItem>(codes);
                }
            }
            catch (Exception error)
            {
                // Any exception while reading, including one from a null Data, is logged under
                // CE:0001 and the list keeps its previous contents. The method returns true on
                // every path.
                _logger.ErrorExt(string.Format("{0} - {1}: '{2}'", "CE:0001", GlobalRsrc.txtClientError, "SavedTest-Service"), error);
            }

            return true;
        }

        private async Task<bool> GetUserStatistics()
        {
            try
            {
                // The counts are read from attributes "tests" and "codes" of element "c". For
                // tests="7" codes="" the page shows 7 and 0. A text that does not parse, such as
                // "abc", leaves 0 after TryParse.
                XmlDataResponse response = await RalbetoContext.GetStatisticsAsync(UserId, ClientSettings.Instance.CurrentLanguagePrefix);
                if (response != null && response.Data != null &&
                    response.Data.Element("c") != null && response.Data.Element("c").HasAttributes)
                {
                    int testsCount = 0, codesCount = 0;

                    string testsCountTxt = response.Data.Element("c").Attribute("tests").GetValue();
                    if (!testsCountTxt.IsBlank())
                        int.TryParse(testsCountTxt, out testsCount);

                    string codesCountTxt = response.Data.Element("c").Attribute("codes").GetValue();
                    if (!codesCountTxt.IsBlank())
                        int.TryParse(codesCountTxt, out codesCount);

                    SavedTestsCount.Text = testsCount.ToString();
                    AccessCodesCount.Text = codesCount.ToString();
                }
            }
            catch (Exception error)
            {
                _logger.ErrorExt(string.Format("{0} - {1}: '{2}'", "CE:0002", GlobalRsrc.txtClientError, "Statistics-Service"), error);
                
                // ShowDialog is modal, so the Loaded handler does not move on to loading the code
                // list until the user closes this error dialog.
                DialogFactory.CreateErrorDialog(GlobalRsrc.AccessCodes_GetUserStatistics_Error5462, error, "5462", true).ShowDialog();
            }

            return true;
        }

        private void InitializeActivateAccessCodeControl()
        {
            // Replaces any earlier bound item with a fresh one for this user, showing the
            // insert-code prompt and a hidden spinner.
            ActivateAccessCodeCtrl.BoundCode = new AccessCodeItem
            {
                UserId = UserId,
                Message = GlobalRsrc.txtInsertCode,
                VisibleSpin = Visibility.Hidden
            };
        }

        private void OnValidateCode()
        {
            if (ActivateAccessCodeCtrl != null && ActivateAccessCodeCtrl.BoundCode != null)
            {
                ActivateAccessCodeCtrl.BoundCode.Message = GlobalRsrc.txtValidateCode;
                // The validation message is set first, and the check itself is then handed to the
                // control along with the current proxy.
                ActivateAccessCodeCtrl.ValidateAccessCode(RootWnd.CommObject.UserProxyDataHandler.Proxy);
            }
        }

        private void ShowTitleHideLogo()
        {
            // The logo is made visible, while the title text is hidden and cleared.
            RootWnd.LogoImg.Visibility = Visibility.Visible;
            RootWnd.TitleText.Visibility = Visibility.Hidden;
            RootWnd.TitleText.Text = string.Empty;
        }

        #endregion
    }
}
