/*
 * Shows the tips page that comes before a test and then, unless told to stop, hands over at once
 * to the test loader. The constructor sets up the resource manager for the current culture and
 * reads the page title. On load the page sets the root window's header, picks a tips address from
 * the validation-tool flag and the test run type, and calls OnGoNext unless CommObject.StopAtNote
 * or the constructor flag is set. OnGoNext builds a Loader window from the root window's and the
 * page's state, shows it, and closes the root window. Back returns to a confirm page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.Controls;
using RALBETO.Client.ObviVan.PresentationVt;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.User;
using RALBETO.Client.Models.Test;
using Loader = RALBETO.Client.ObviVan.Presentation.Loader;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Interaction logic for TestInstructions.xaml
    /// </summary>
    public partial class TestInstructions : PageBase
    {
        /// <summary>
        /// When true, the page stays on screen and the user leaves it through Next or Back.
        /// </summary>
        private readonly bool _stopHere;
        private readonly string _strTitle;
        public TestInstructions(bool stopAtInstructions = false)
        {
            // Registering and setting the locale come before GetResourceString, so the title is
            // read in the current culture.
            RALBETO.Client.ObviVan.Resources.Service.ResourceManagerService.RegisterManager("GlobalRsrc", RALBETO.Client.ObviVan.Resources.GlobalRsrc.ResourceManager,false);
            RALBETO.Client.ObviVan.Resources.Service.ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);
            _strTitle = RALBETO.Client.ObviVan.Resources.Service.ResourceManagerService.GetResourceString("GlobalRsrc", "titleInstructions");
            _stopHere = stopAtInstructions;
            InitializeComponent();
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;

        }
      
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            
            RootWnd.LogoImg.Visibility = Visibility.Collapsed;
            RootWnd.TitleText.Visibility = Visibility.Visible;
            RootWnd.TitleText.Text = _strTitle;
            OnNavigate();

            // The browser is pointed at the tips page first; without a stop flag OnGoNext then
            // closes the root window right away.
            if (RootWnd.CommObject.StopAtNote || _stopHere) return;
            
            OnGoNext();
        }
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            OnGoNext();
        }
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (ClientSettings.Instance.IsValidationTool)
            {
                // In the validation tool, Back goes to the validation confirm page, which must not
                // run its Next path by itself (its flag means "go straight on").
                RootWnd.RootFrame.Navigate(new ConfirmTestVt(new ValidationToolRespository(RootWnd.CommObject.UserProxyDataHandler.Proxy), false));
                return;
            }

            // Outside the validation tool, Back returns to the normal confirm page.
            RootWnd.RootFrame.Navigate(new ConfirmTest());
        }

        private void OnGoNext()
        {
            // Only in the validation tool does the loader get a repository and the selected data;
            // otherwise both constructor arguments are null.
            var testLoader = ClientSettings.Instance.IsValidationTool ? new Loader(new ValidationToolRespository(RootWnd.CommObject.UserProxyDataHandler.Proxy), null) {SelectedData = RootWnd.SelectedData} : new Loader(null, null);

            testLoader.IsTrialTest = RootWnd.IsTrialTest;
            testLoader.IsNewTest = RootWnd.IsNewTest;
            testLoader.UserSigned = RootWnd.UserSigned;
            testLoader.AccessCode = RootWnd.AccessCode;
            testLoader.UserTest = UserTest;
            testLoader.Test = Test;
            testLoader.CommObject = RootWnd.CommObject;
            // The loader gets all the copied state before it is shown, and only then is the root
            // window closed.
            testLoader.Show();
            RootWnd.Close();
        }

        private void OnNavigate()
        {
            var prefix = ClientSettings.Instance.CurrentLanguagePrefix;
       
            // The browser stays hidden until browser_LoadCompleted reveals it, so a half-loaded
            // page is not shown.
            insBrowser.Visibility = Visibility.Hidden;

            // The run type defaults to Test and is replaced only in the validation tool: from Test
            // for a new test, or from UserTest otherwise.
            var testRunType = ETestRunType.Test;
            
            if (IsNewTest & Test != null)
            {
                if (ClientSettings.Instance.IsValidationTool)
                {
                    testRunType = Test.TestRunType;
                }

            }
            else if (!IsNewTest & UserTest != null)
            {
                if (ClientSettings.Instance.IsValidationTool)
                {
                    testRunType = UserTest.TestRunType;
                    
                }
                }
                
            Uri url;

            if (ClientSettings.Instance.IsValidationTool)
            {
                // In the validation tool, Project and V2 use their validation-tool addresses and
                // any other type uses the shared test tips address.
                switch (testRunType)
                {
                    case ETestRunType.Project:
                        url = new Uri(String.Format(ClientUri.Instance.UriProjectTipsBrowserVt, prefix));
                        break;
                    case ETestRunType.V2:
                        url = new Uri(String.Format(ClientUri.Instance.UrlTestTipsV2Vt, prefix));
                        break;
                    default:
                        url = new Uri(String.Format(ClientUri.Instance.UriTestTipsBrowser, prefix));
                        break;
                }
            }
            else
            {
                // Project and V2 have their own tips addresses here; any other run type uses the
                // shared test tips address.
                switch (testRunType)
                {
                    case ETestRunType.Project:
                        url = new Uri(String.Format(ClientUri.Instance.UriProjectTipsBrowser, prefix));
                        break;
                case ETestRunType.V2:
                        url = new Uri(String.Format(ClientUri.Instance.UrlTestTipsV2, prefix));
                        break;
                    default:
                        url = new Uri(String.Format(ClientUri.Instance.UriTestTipsBrowser, prefix));
                        break;
                }
                
            }

            

            insBrowser.Source = url;

        }

        /// <summary>
        /// Reveals the browser that OnNavigate hid once its page has finished loading.
        /// </summary>
        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            insBrowser.Visibility = Visibility.Visible;
        }
    }
}
