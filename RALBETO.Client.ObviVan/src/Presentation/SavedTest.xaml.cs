/*
 * Runs the page that lists a user's saved practice tests and lets the user resume one. On load,
 * saved tests are read from the practice-test repository as XML and turned into TestItem objects
 * bound to TestItemsControls. User statistics are read next; if no saved tests are counted, the
 * page moves to AccessCodes, otherwise it may jump straight to a saved result named by
 * CommObject.SavedTestId. Clicking a test runs an Office version check, a sample-document check
 * with an offer to download, and an attempt-limit prompt before navigating to ConfirmTest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using log4net.Util;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Entities;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Controls;
using RALBETO.Client.ObviVan.Presentation.Downloader;
using RALBETO.Client.ObviVan.Resources;
using System.IO;
using UserTest = RALBETO.Client.ObviVan.BusinessLogic.Models.UserTest;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Interaction logic for SavedTest.xaml
    /// </summary>
    public partial class SavedTest
    {
        #region Class Members

        private readonly ILog _logger;

        private readonly IPracticeTestRepository _practiceTestContext;
        /// <summary>
        /// With no injected repository, every read of this property asks the factory for a new one
        /// built on the current proxy, so GetSavedTests and GoToConfirm may receive different
        /// instances.
        /// </summary>
        public IPracticeTestRepository PracticeTestContext => _practiceTestContext ?? RepositoryFactory.Instance.CreatePracticeTestRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy);

        private readonly IRalbetoRepository _ralbetoContext;
        public IRalbetoRepository RalbetoContext => _ralbetoContext ?? RepositoryFactory.Instance.CreateRalbetoRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy);

        #endregion Class Members

        #region Constructors
        
        public SavedTest()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(SavedTest));
            InitializeComponent();

            // Applies the client's configured layout direction to the whole page.
            FlowDirection = (FlowDirection) ClientSettings.Instance.FlowDirection;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the logger, XAML and flow direction are set
        /// first; a null argument leaves the factory fallback in the properties active.
        /// </summary>
        public SavedTest(IPracticeTestRepository ptRepository = null, IRalbetoRepository ralbetoRepository = null) : this()
        {
            _practiceTestContext = ptRepository;
            _ralbetoContext = ralbetoRepository;
        }
        
        #endregion Constructors

        #region Event Handlers

        private async void OnGoTestClick(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext is the clicked test; anything that is not a TestItem is
            // ignored.
            var selectedItem = ((TestItemControl)sender).DataContext as TestItem;
            if (selectedItem == null) return;

            if (selectedItem.TestRunType != ETestRunType.Grader)
            {
                // Only versions 2013 and 2010 are checked, so a non-grader test with version 2016
                // skips the installed-Office check entirely.
                if (selectedItem.Version == 2013 || selectedItem.Version == 2010)
                {
                    if (!MsOfficeHelper.Instance.VerifyOfficeVersion(selectedItem.ProductName, selectedItem.Version))
                    {
                        DialogFactory.CreateErrorDialog(GlobalRsrc.OfficeVersionNotInstalledString, "TSL:0001-0", true).ShowDialog();
                        return;
                    }
                }
            }

            if (selectedItem.TestRunType == ETestRunType.Grader || 
                selectedItem.TestRunType == ETestRunType.Email ||
                selectedItem.TestRunType == ETestRunType.PowerPointAnimations)
            {
                var rootDefault = ClientPaths.Instance.GetSampleDocsLanguagePathBuild(ClientSettings.Instance.CurrentLanguagePrefix);
                var sampleFiles = await RalbetoContext.GetSampleDocumentsForTestAsync(selectedItem.TestId, ClientSettings.Instance.CurrentLanguagePrefix);
                // Distinct means a file listed by several sample entries is checked and downloaded
                // only once.
                var templateList =  sampleFiles.Select(t => t.FilePath).Distinct().ToList();
                if (templateList.Count > 0)
                {
                    var notInstalledList = new List<string>();
                    templateList.ForEach(template =>
                    {
                        // Each template path is turned into a Windows path under the language
                        // root, so "docs/a.docx" is looked for as "docs\a.docx" under rootDefault.
                        if (!File.Exists(Path.Combine(rootDefault, template.Replace("/", "\\"))))
                            notInstalledList.Add(template);
                    });
                    if (notInstalledList.Count > 0)
                    {
                        var dResult = DialogFactory.CreateMessageDialog(GlobalRsrc.RequiredTestResourcesNotInstalledString).ShowDialog();
                        if (dResult != null && dResult.Value)
                        {
                            var lResult = new ResourceDownloader(notInstalledList, false).ShowDialog();
                            // ShowDialog returns a nullable bool, so only an explicit false
                            // aborts; a null result lets the flow continue.
                            if (lResult != null && !lResult.Value) return;
                        }
                        else return;
                    }
                }
            }
            // With Attempt 2 and MaxAttempt 3 the test opens directly; with Attempt 3 the user
            // sees the limit message and can still confirm to continue.
            if (selectedItem.Attempt < selectedItem.MaxAttempt)
                GoToConfirm(selectedItem);
            else
            {
                var bResult = DialogFactory.CreateMessageDialog(string.Format(GlobalRsrc.MaxTestAttemptsMessageStringFormat, selectedItem.MaxAttempt)).ShowDialog();
                if (bResult != null && bResult.Value)
                {
                    GoToConfirm(selectedItem);
                }
            }
        }

        /// <summary>
        /// Saved tests must be loaded before the statistics so that SwitchServer can search the
        /// filled ItemsSource; SwitchServer is skipped when GetUserStatistics has already navigated
        /// away.
        /// </summary>
        private async void SavedTestsPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            RootWnd.LogoImg.Visibility = Visibility.Visible;
            RootWnd.TitleText.Visibility = Visibility.Hidden;
            RootWnd.TitleText.Text = string.Empty;
            await GetSavedTests();
            var sResult = await GetUserStatistics();

            if( sResult )
            {
                // switch test server if switching is required
                SwitchServer();
            }
        }

        private void SavedTestsPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        private void spAccessCodes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GotoAccessCodes();
        }

        #endregion Event Handlers

        #region Private Functions

        private async System.Threading.Tasks.Task<bool> GetSavedTests()
        {
            try
            {
                // Only RalbetoContext is null-checked here, although the call below uses
                // PracticeTestContext.
                if (RalbetoContext == null) return true;
                var response = await PracticeTestContext.GetSavedTestsAsync( UserId, ClientSettings.Instance.CurrentLanguagePrefix );

                if (response == null) return true;

                // The query is deferred, so the XML is only parsed when the ObservableCollection
                // enumerates it, and a missing or malformed element throws inside the try.
                // ProductName joins category and product as "category | product".
                var items = from t in response.Data.Elements("test")
                            select new TestItem
                            {
                                ResultId = t.Element("testResultId").GetValue<long>(),
                                TestId = t.Element("testId").GetValue<long>(),
                                TestName = (string)t.Element("testName"),
                                Saved = (string)t.Element("started"),
                                ProductName = string.Format("{0} | {1}", (string)t.Element("category"), (string)t.Element("product")),
                                Version = t.Element("version").GetValue<long>(),
                                TestRunType = t.Element("typeTest").GetValue<ETestRunType>(),
                                Attempt = t.Element("attempt").GetValue<int>(),
                                MaxAttempt = t.Element("maxAttempt").GetValue<int>()
                            };
                TestItemsControls.ItemsSource = new ObservableCollection<TestItem>(items);
            }
            catch (Exception ex)
            {
                // On failure the error is logged under code CE:0001 and the list keeps whatever it
                // held before.
                _logger.LogE(
                    string.Format("{0} - {1}: '{2}'", "CE:0001", GlobalRsrc.txtClientError, "SavedTest-Service"), 
                    ex);
            }
            return true;
        }

        /// <summary>
        /// Returns false only after navigating to AccessCodes because no saved tests were counted.
        /// The early returns below report true without updating either count text.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GetUserStatistics()
        {
            var testCount = 0;
            var codeCount = 0;
            try
            {
                if (RalbetoContext == null) return true;
                var response = await RalbetoContext.GetStatisticsAsync( UserId, ClientSettings.Instance.CurrentLanguagePrefix );
                if( response == null || response.Data == null ) return true;  
                var element = response.Data.Element( "c" );
                if( element == null || !element.HasAttributes ) return true;

                var testsAttribute = element.Attribute("tests");
                if( testsAttribute != null )
                {
                    var tests = testsAttribute.Value;
                    if( !tests.IsBlank() )
                    {
                        // TryParse writes 0 on failure, so a tests value that is not a number
                        // counts as no tests.
                        Int32.TryParse( tests, out testCount );
                    }
                }

                var codesAttribute = element.Attribute("codes");
                if( codesAttribute != null )
                {
                    var codes = codesAttribute.Value;
                    if( !codes.IsBlank() )
                    {
                        Int32.TryParse( codes, out codeCount );
                    }
                }

                // Both counts are shown even when only one attribute was present; the missing one
                // shows 0.
                SavedTestsCount.Text = testCount.ToString();
                AccessCodesCount.Text = codeCount.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogE(
                    string.Format("{0} - {1}: '{2}'", "CE:0002", GlobalRsrc.txtClientError, "Statistics-Service"), 
                    ex);
                // Unknown counts are not zero counts, so the page stays on the saved tests.
                return true;
            }

            // check if there are any tests
            if (testCount == 0)
            {
                // A missing, blank or non-numeric tests attribute also lands here, because
                // testCount is then 0.
                GotoAccessCodes(); // Go to Access Codes if no test found
                return false;
            }

            return true;
        }

        private void GotoAccessCodes()
        {
            // Navigation is skipped when the root window or its communication object is not
            // available.
            if( RootWnd is null || RootWnd.CommObject is null ) return;
            // The current user test and test are cleared so the access-codes page starts without a
            // previous selection.
            RootWnd.UserTest = null;
            RootWnd.Test = null;
            RootWnd.RootFrame.Navigate(new AccessCodes());
        }

        private void GoToConfirm(TestItem selectedItem)
        {
            // IsNewTest false marks the run as resuming a saved result, identified by its ResultId
            // rather than the test id.
            RootWnd.IsNewTest = false;
            RootWnd.UserTest = new UserTest(selectedItem.ResultId);
            RootWnd.RootFrame.Navigate(new ConfirmTest(PracticeTestContext));
        }

        private void SwitchServer()
        {
            if( RootWnd is null || RootWnd.CommObject is null ) return;
            // Only a positive pending SavedTestId triggers the jump, and only once StopAtSelection
            // has not already been set.
            if (RootWnd.CommObject.SavedTestId <= 0 || RootWnd.CommObject.StopAtSelection) return;

            try
            {
                // A non-collection ItemsSource makes this cast throw, which the catch below logs;
                // a null ItemsSource just returns.
                var coll = (ObservableCollection<TestItem>)TestItemsControls.ItemsSource;
                if (coll == null)
                    return;

                var testItem = coll.FirstOrDefault(ti => ti.ResultId == RootWnd.CommObject.SavedTestId);
                if( testItem == null ) return;

                // StopAtSelection is set before navigating, so later loads of this page do not
                // redirect to the same saved test again.
                RootWnd.CommObject.StopAtSelection = true;
                RootWnd.IsNewTest = false;
                RootWnd.UserTest = new UserTest(testItem.ResultId);
                RootWnd.RootFrame.Navigate(new ConfirmTest(PracticeTestContext));
            }
            catch (Exception ex)
            {
                _logger.ErrorExt("SavedTest.SwitchServer()", ex);
            }
        }

        #endregion Private Functions
    }
}
