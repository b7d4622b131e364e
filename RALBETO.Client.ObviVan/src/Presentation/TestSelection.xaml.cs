/*
 * Lets the user pick a product, a training or testing mode and a test, using data fetched for an
 * access code or for a trial, and then hands the chosen test to the confirmation page. On load,
 * the fetched XML is turned into a product list and a full test list kept in _testsList. Choosing
 * a product sets the mode radio buttons, and the mode radios filter the test list by product, mode
 * and version. SwitchServer can then preselect a test named by CommObject.TestID and move on by
 * itself. OnGoNext validates the choices, checks the installed Office version and the sample
 * documents, builds a Test on RootWnd and navigates to ConfirmTest, while OnGoBack clears
 * CommObject and returns to SavedTest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using log4net;
using log4net.Util;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Presentation.Downloader;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.ObviVan.Resources.Service;
using System.Threading.Tasks;
using System.IO;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Interaction logic for TestSelection.xaml
    /// </summary>
    public partial class TestSelection : PageBase
    {
        /// <summary>
        /// Shown by OnGoNext both when the detected Office version differs from the product version
        /// and when VerifyTest fails, with the same error code in both cases.
        /// </summary>
        private const string OfficeRequirementMsg =
            "Sorry. The selected test requires that the correct version of Office be installed and that the Primary Interop Assemblies are also installed correctly. Please view our support page at www.testvendor.example/support for instructions.";

        //Logger.
        private readonly ILog _logger;

        //Model.
        private readonly IAccessCodeRepository _accessCodeContext;
        /// <summary>
        /// When these repository fields are null, the getters below create a new repository from
        /// the factory on every read and do not store it.
        /// </summary>
        private readonly IPracticeTestRepository _practiceTestContext;
        /// <summary>
        /// Unlike the two fields above, this one can be replaced through the RalbetoContext setter,
        /// so a caller can supply its own repository.
        /// </summary>
        private IRalbetoRepository _ralbetoContext;
        /// <summary>
        /// Holds the full, unfiltered test list from the last successful load and is null until
        /// then; FilterByMode and SwitchServer do nothing while it is null or empty.
        /// </summary>
        private List<TestItem> _testsList;

        //Resources.
        private readonly string _strSelOne;
        /// <summary>
        /// Both strings are resolved once, in the constructor, in the culture that is active at
        /// that moment.
        /// </summary>
        private readonly string _strTitle;

        public TestSelection()
        {
            //Set Page Logger.
            _logger = LoggingService.Instance.GetLogger(typeof(TestSelection));
            
            //Set Page Resources.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
            // The locale must be switched before the two GetResourceString calls, or the title and
            // the placeholder text would come from the previous culture.
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);
            _strTitle = ResourceManagerService.GetResourceString("GlobalRsrc", "titleTestSelection");
            _strSelOne = ResourceManagerService.GetResourceString("GlobalRsrc", "txtSelectOne");

            InitializeComponent();

            // The cast assumes the setting holds a valid FlowDirection value, where 0 is
            // LeftToRight and 1 is RightToLeft.
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
        }

        public IAccessCodeRepository AccessCodeContext
        {
            get
            {
                // Builds the repository on the user's proxy from CommObject, so RootWnd.CommObject
                // must be set before the first read.
                return _accessCodeContext ??
                       RepositoryFactory.Instance.CreateAccessCodeRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy);
            }
        }

        public IPracticeTestRepository PracticeTestContext
        {
            get
            {
                return _practiceTestContext ??
                       RepositoryFactory.Instance.CreatePracticeTestRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy);
            }
        }

        public IRalbetoRepository RalbetoContext
        {
            // Same fallback as the other two contexts: the factory result is not stored, so every
            // read without an injected value asks the factory again.
            get { return _ralbetoContext ?? RepositoryFactory.Instance.CreateRalbetoRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy); }
            set { _ralbetoContext = value; }
        }
       
        #region INavigable Members
        /// <summary>
        /// Clears the session fields and returns to the saved test page.
        /// </summary>
        private void BackCmd_OnClick(object sender, RoutedEventArgs e)
        {
            OnGoBack();
        }

        /// <summary>
        /// Runs the same validation and checks as an automatic advance from SwitchServer.
        /// </summary>
        private void NextCmd_OnClick(object sender, RoutedEventArgs e)
        {
            OnGoNext();
        }

        /// <summary>
        /// The order matters: SwitchServer needs both _testsList and the bound product list, so it
        /// runs only after the awaited load has finished.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //Set Root Window properties.
            RootWnd.LogoImg.Visibility = Visibility.Collapsed;
            RootWnd.TitleText.Visibility = Visibility.Visible;
            RootWnd.TitleText.Text = _strTitle;

            // For the two quit navigation modes the progress view is hidden at once; otherwise it
            // stays visible until the load hides it after the fetch.
            if (RootWnd.CommObject.ENavTo == ENavigationTo.QuitToSurpMethod || RootWnd.CommObject.ENavTo == ENavigationTo.QuitToSurpPathMethod)
            {
                ProgressViewB.Visibility = Visibility.Hidden;
            }

            await OnPopulateGetPracticeTestsAsync();

            //Launch SIN.
            SwitchServer();
        }
        #endregion

        #region Radio Buttons Members
        /// <summary>
        /// Any change of product, including one made in code by SwitchServer, resets the radios and
        /// the test list through FilterByProduct.
        /// </summary>
        private void ProductComboB_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterByProduct();
        }

        private void spinnerProgress_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // AppInfoImg is shown only while the spinner is Hidden; if the spinner is Visible or
            // Collapsed, the image is hidden. The sender must be a Viewbox or the cast throws.
            AppInfoImg.Visibility = ((Viewbox)sender).Visibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
        }

        private void TestingRadio_OnChecked(object sender, RoutedEventArgs e)
        {
            // The Ada radio is updated first, and the test list is filtered only once products are
            // bound and one of them is selected.
            TrainingTestingRadioChanged();
            if (ProductComboB.ItemsSource == null || ProductComboB.SelectedItem == null) return;
            FilterByMode(ETestMode.Testing);
        }

        private void TrainingRadio_OnChecked(object sender, RoutedEventArgs e)
        {
            TrainingTestingRadioChanged();
            if (ProductComboB.ItemsSource == null || ProductComboB.SelectedItem == null) return;
            FilterByMode(ETestMode.Training);
        }

        private void TestingRadio_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking only updates the Ada radio; the checked handler of the other radio does
            // the filtering.
            TrainingTestingRadioChanged();
        }

        private void TrainingRadio_OnUnChecked(object sender, RoutedEventArgs e)
        {
            TrainingTestingRadioChanged();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Triggered by radio button changes. The behaviour of the Test radio button determines if the
        /// Ada radio can be active or not.
        /// </summary>
        public void TrainingTestingRadioChanged()
        {
            // Each named control is null-checked before use, so this method can run before the
            // page's elements have been assigned.
            if (TrainingRadio != null)
            {
                if (TrainingRadio.IsChecked != null)
                {
                    if (TrainingRadio.IsChecked.Value && IsAdaRadio != null)
                    {
                        IsAdaRadio.Visibility = Visibility.Collapsed;
                        IsAdaRadio.IsEnabled = false;
                        IsAdaRadio.IsChecked = false;
                    }
                }
            }

                
            // This is the only path that shows the Ada option: Testing is checked and
            // ClientSettings enables Ada. The option is shown but unchecked, and the method
            // returns early.
            if (TestingRadio != null)
            {
                if (TestingRadio.IsChecked != null)
                {
                    if (TestingRadio.IsChecked.Value && ClientSettings.Instance.IsAdaEnabled && IsAdaRadio != null)
                    {
                        IsAdaRadio.Visibility = Visibility.Visible;
                        IsAdaRadio.IsEnabled = true;
                        IsAdaRadio.IsChecked = false;
                        return;
                    }
                }
            }

            // In every other case, for example Training checked or Ada disabled in settings, the
            // Ada radio ends collapsed, disabled and unchecked, so a mode change always clears an
            // earlier Ada choice.
            if (IsAdaRadio == null) return;
            IsAdaRadio.Visibility = Visibility.Collapsed;
            IsAdaRadio.IsEnabled = false;
            IsAdaRadio.IsChecked = false;
        }

        /// <summary>
        /// Switch-In-Number service to ICC/Pencast.
        /// </summary>
        protected void SwitchServer()
        {
            // Runs only when a code is present, TestID is positive and the tests have loaded;
            // otherwise the user makes the selection by hand.
            if (RootWnd.CommObject != null && !RootWnd.CommObject.Code.IsBlank() && RootWnd.CommObject.TestID > 0 &&
                _testsList != null && _testsList.Count > 0)
            {
                // The lookup searches the full list, so a test is found whatever product or mode
                // is currently shown.
                var test = _testsList.FirstOrDefault(ti => ti.TestId == RootWnd.CommObject.TestID);
                if (test !=null)
                {
                    // The full list is bound first, but selecting the product just below raises
                    // SelectionChanged, and FilterByProduct then replaces this source with the
                    // filtered list.
                    TestPoolComboB.ItemsSource = new ObservableCollection<TestItem>(_testsList);

                    if (ProductComboB.ItemsSource is ObservableCollection<ProductItem> productItemList &&
                        productItemList.Count > 0)
                    {
                        var prodItem = productItemList.FirstOrDefault(pi => pi.ProductId == test.ProductId);
                        if (prodItem != null)
                        {
                            // Selecting the product calls FilterByProduct, which enables the
                            // radios for the product's mode and filters the tests.
                            ProductComboB.SelectedIndex = productItemList.IndexOf(prodItem);

                            // Checking a radio raises its Checked handler, which filters by that
                            // mode. If the radio is already checked, no event is raised, but
                            // FilterByProduct has already filtered.
                            if (test.Mode == ETestMode.Testing)
                            {
                                TestingRadio.IsChecked = true;
                            }
                            else
                            {
                                TrainingRadio.IsChecked = true;
                            }
                            // This selection matches because the filtered list holds the same
                            // TestItem instances taken from _testsList.
                            TestPoolComboB.SelectedItem = test;

                            // When StopAtSelection is false, the page advances as if Next had been
                            // clicked; OnGoNext still validates and may stop on a failed check.
                            if (!RootWnd.CommObject.StopAtSelection)
                            {
                                OnGoNext();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// User has selected Training / Testing (radio button), just filter.
        /// </summary>
        private void FilterByMode(ETestMode mode)
        {
            //Same tests are populated for both training/testing.
            if (_testsList != null && _testsList.Count > 0)
            {
                //Apply filter.
                var selectedProductItem = ProductComboB.SelectedItem as ProductItem;
                // With no product selected the test list is left unchanged.
                if (selectedProductItem == null) return;

                // A test must match the selected product's id, the requested mode and the
                // product's version. For example, for product 5 with version 2016 in Testing mode,
                // only tests with productId 5, version 2016 and mode Testing remain.
                var listFilter = _testsList.Where(t => t.ProductId == selectedProductItem.ProductId && t.Mode == mode && t.Version == selectedProductItem.Version).ToList();
                // The placeholder has id -1 and sits at index 0, which OnValidate treats as no
                // selection.
                listFilter.Insert(0, new TestItem(-1, _strSelOne, -1, string.Empty, 0, ETestMode.None, 0, 0, 0, 0, 0, false, ETestRunType.None, string.Empty));

                TestPoolComboB.DisplayMemberPath = "TestName";
                TestPoolComboB.ItemsSource = new ObservableCollection<TestItem>(listFilter);
                // Each filter resets the selection to the placeholder, so changing the product or
                // mode clears any earlier test choice.
                TestPoolComboB.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// User has selected product, just filter.
        /// </summary>
        private void FilterByProduct()
        {
            // Runs only when products are bound and one is selected. The placeholder product has
            // mode None, so no case below matches and the radios and test list stay as they were.
            var productItemList = ProductComboB.ItemsSource as ObservableCollection<ProductItem>;
            if (productItemList != null && productItemList.Count > 0 && ProductComboB.SelectedItem != null)
            {
                var selectedProductItem = ProductComboB.SelectedItem as ProductItem;
                if (selectedProductItem != null)
                    switch (selectedProductItem.Mode)
                    {
                        case ETestMode.Training:
                            // Checking Training also raises its Checked handler, which filters, so
                            // the list is filtered twice with the same result.
                            TrainingRadio.IsEnabled = true;
                            TrainingRadio.IsChecked = true;
                            TestingRadio.IsEnabled = false;
                            FilterByMode(ETestMode.Training);
                            break;
                        case ETestMode.Testing:
                            TestingRadio.IsEnabled = true;
                            TestingRadio.IsChecked = true;
                            TrainingRadio.IsEnabled = false;
                            FilterByMode(ETestMode.Testing);
                            break;
                        case ETestMode.Both:
                            TrainingRadio.IsEnabled = true;
                            TestingRadio.IsEnabled = true;

                            // For products that support both modes, the current radio is kept:
                            // Testing if it is checked, otherwise the Training list is shown.
                            if (TestingRadio.IsChecked != null && TestingRadio.IsChecked.Value)
                                FilterByMode(ETestMode.Testing);
                            else
                                FilterByMode(ETestMode.Training);
                            break;
                    }
            }
        }

        #endregion

        //Service.

        /// <summary>
        /// Get Data from DB.
        /// </summary>
        private async Task<XElement> OnGetData(bool isTrial, long userId, long codeId, string lang)
        {
            // Non-trial users get tests for their user id and code id, and trials get tests by
            // language only. A null result or an exception falls through to the empty element
            // below.
            try
            {
                if (!isTrial)
                {
                    var dr = await AccessCodeContext.GetPracticeTests(userId, codeId, lang);
                    if (dr != null)
                        return dr.Data;
                }
                else
                {
                    var dr = await PracticeTestContext.GetTrialTestsAsync(lang);
                    if (dr != null)
                        return dr.Data;
                }
            }
            catch (Exception e)
            {
                // The error is logged and shown in a modal dialog, then the empty result is
                // returned so the page still loads with only the placeholders.
                _logger.LogE("Get access code practice test error", e);
                DialogFactory.CreateErrorDialog("Get access code practice test error", e, "TSL:0000-0", true)
                             .ShowDialog();
            }

            // An empty Tests element has no Products or Test descendants, so the caller binds only
            // the placeholder product and an empty test list.
            return new XElement("Tests");
        }

        /// <summary>
        /// Go Back to Welcome (Saved Test Page) Page.
        /// </summary>
        private void OnGoBack()
        {
            //Modify CommObject.
            RootWnd.CommObject.TestID = 0;
            // Clearing the code, and TestID above, means SwitchServer's conditions fail the next
            // time this page loads, so no test is preselected.
            RootWnd.CommObject.Code = string.Empty;
            RootWnd.CommObject.Username = string.Empty;
            RootWnd.CommObject.Password = string.Empty;
            RootWnd.CommObject.ENavTo = ENavigationTo.None;
            RootWnd.IsTrialTest = false;

            //Navigate.
            RootWnd.RootFrame.Navigate(new SavedTest());
        }

        /// <summary>
        /// Go Direct to Confirmation Page.
        /// </summary>
        private async void OnGoNext()
        {
            // OnValidate ensures the placeholder is not selected in either list and that a mode
            // radio is checked.
            if (!OnValidate()) return;

            var selectedProductItem = (ProductItem)ProductComboB.SelectedItem;
            var selectedTestItem = (TestItem)TestPoolComboB.SelectedItem;

            if (selectedProductItem == null || selectedTestItem == null) return;

            //Check the installed office version.
            if (selectedTestItem.TestRunType != ETestRunType.Simulation)
            {
                // Only non-simulation tests need Office. The version is looked up in the registry
                // for the product name first, and reflection is used only when that gives a blank
                // result.
                var officeVersion = MsOfficeHelper.Instance.DetermineOfficeVersionByRegistry(selectedTestItem.ProductName);
                if (officeVersion.IsBlank())
                    officeVersion = MsOfficeHelper.Instance.DetermineOfficeVersionByReflection(string.Empty);

                // A mismatch is reported only when a version was detected. The comparison is
                // between strings, the product's numeric Version against the detected text; if
                // nothing was detected, the check moves on to VerifyTest.
                if (!officeVersion.IsBlank() && selectedProductItem.Version.ToString() != officeVersion)
                {
                    DialogFactory.CreateErrorDialog(OfficeRequirementMsg, "TSL:0001-0", true).ShowDialog();
                    return;
                }

                EioErrorType errorType;
                // Any failure from VerifyTest shows the same Office requirement message and stays
                // on the page.
                if (!MsOfficeHelper.Instance.VerifyTest(selectedTestItem.TestRunType, selectedTestItem.ProductName, selectedTestItem.Version,
                        selectedTestItem.DocsFolder, out errorType, ClientSettings.Instance.Language))
                {
                    DialogFactory.CreateErrorDialog(OfficeRequirementMsg, "TSL:0001-0", true).ShowDialog();
                    return;
                }
            }

            //Check the sample documents.
            if (selectedTestItem.TestRunType == ETestRunType.Simulation || selectedTestItem.TestRunType == ETestRunType.Project2 ||
                selectedTestItem.TestRunType == ETestRunType.Project)
            {
                // Sample documents are checked only for Simulation, Project and Project2 tests,
                // under the folder for the current language prefix.
                var rootDefault = ClientPaths.Instance.GetSampleDocsLanguagePathBuild(ClientSettings.Instance.CurrentLanguagePrefix);
                var sampleDocs = await RalbetoContext.GetSampleDocumentsForTestAsync(selectedTestItem.TestId, ClientSettings.Instance.CurrentLanguagePrefix);
                // Paths are de-duplicated, and each one is checked on disk with forward slashes
                // turned into backslashes. For example, "word/a.docx" is looked for at
                // rootDefault\word\a.docx.
                var templates = sampleDocs.Select(t => t.FilePath).Distinct().ToList();

                if (templates.Count > 0)
                {
                    var notInstalledList = new List<string>();
                    templates.ForEach(template =>
                    {
                        if (!File.Exists(Path.Combine(rootDefault, template.Replace("/", "\\"))))
                            notInstalledList.Add(template);
                    });

                    if (notInstalledList.Count > 0)
                    {
                        var answer = DialogFactory.CreateMessageDialog("There are test resources that need to be dowloaded in order to take this test. Would you like to download and install them?")
                                                  .ShowDialog();
                        // If the user declines or closes the question, the page stays as it is.
                        if (answer == null || !answer.Value) return;

                        var downloader = new ResourceDownloader(notInstalledList, false);
                        var downloaded = downloader.ShowDialog();
                        // Only an explicit false from the downloader stops here; a null dialog
                        // result lets the flow continue.
                        if (downloaded != null && !downloaded.Value) return;
                    }
                }
            }

            var mode = ETestMode.None;
            // If neither radio is checked, the mode stays None.
            if (TrainingRadio.IsChecked != null && TrainingRadio.IsChecked.Value) mode = ETestMode.Training;
            else if (TestingRadio.IsChecked != null && TestingRadio.IsChecked.Value) mode = ETestMode.Testing;
            
            var adaIsChecked = false;
            if (IsAdaRadio.IsChecked != null)
            {
                adaIsChecked = IsAdaRadio.IsChecked.Value;
            }

            // Trials always get a fixed limit of 0 hours, 3 minutes and 0 seconds; other tests use
            // the item's hours, minutes and seconds.
            var testTime = !IsTrialTest ? new TestTime(selectedTestItem.Hrs, selectedTestItem.Min, selectedTestItem.Sec) : new TestTime(0, 3, 0);

            var minScore = selectedTestItem.MinScore;

            var test = new Test(selectedTestItem.TestId, selectedTestItem.TestName)
            {
                NaviMode = ENavigationMode.Any,
                StrProducts = selectedTestItem.ProductName,
                Category = selectedProductItem.Category,
                Version = selectedProductItem.Version,
                Folder = selectedTestItem.DocsFolder
            };

            // Each known run type is copied along with a TypeTest whose id is the enum value cast
            // to long. Any other value becomes run type None with the fixed id 3 and the text
            // "Mixed environment".
            switch (selectedTestItem.TestRunType)
            {
                case ETestRunType.Live:
                    test.TestRunType = ETestRunType.Live;
                    test.Type = new TypeTest((long)ETestRunType.Live, "Live environment");
                    break;
                case ETestRunType.Simulation:
                    test.TestRunType = ETestRunType.Simulation;
                    test.Type = new TypeTest((long)ETestRunType.Simulation, "Simulation environment");
                    break;
                case ETestRunType.Project:
                    test.TestRunType = ETestRunType.Project;
                    test.Type = new TypeTest((long)ETestRunType.Project, "Project environment");
                    break;
                case ETestRunType.Project2:
                    test.TestRunType = ETestRunType.Project2;
                    test.Type = new TypeTest((long)ETestRunType.Project2, "Project environment V2");
                    break;
                default:
                    test.TestRunType = ETestRunType.None;
                    test.Type = new TypeTest(3L, "Mixed environment");
                    break;
            }

            test.Mode = mode;
            test.MinScore = minScore;
            // For example, a minimum score of 700 gives "700 pts.".
            test.StrMinScore = string.Format("{0} pts.", minScore);
            test.RemainingTime = testTime;
            test.NumberOfQuestions = selectedTestItem.Questions;

            // The new test and these flags pass to ConfirmTest through RootWnd, and the Ada choice
            // is stored globally in ClientSettings.
            RootWnd.Test = test;
            RootWnd.UserTest = null;
            RootWnd.IsNewTest = true;
            ClientSettings.Instance.IsAdaActive = adaIsChecked;

            RootWnd.RootFrame.Navigate(new ConfirmTest("code"));
        }

        /// <summary>
        /// Populate Products and tests Data.
        /// </summary>
        private async Task OnPopulateGetPracticeTestsAsync()
        {
            // Any exception in the fetch or the XML parsing is caught below, which leaves the page
            // with whatever had already been bound.
            try
            {
                var codeId = 0L;
                // Trials pass 0 as the code id, because OnGetData does not use it for them.
                if (!IsTrialTest)
                    codeId = CodeId;

                //Get Data.
                var dbData = await OnGetData(IsTrialTest, UserId, codeId, ClientSettings.Instance.CurrentLanguagePrefix);
                // The progress view is hidden even when the result is empty. Each child of
                // Products must carry every attribute read next; a missing or unparsable one
                // throws before anything is bound.
                this.ProgressViewB.Visibility = Visibility.Hidden;

                //Populate Products.
                var products = dbData.Descendants("Products").Elements().Select(prodItem => new ProductItem(prodItem.Attribute("productId").GetValue<long>(), prodItem.Attribute("product").GetValue(), prodItem.Attribute("category").GetValue(), prodItem.Attribute("version").GetValue<long>(), prodItem.Attribute("mode").GetValue<ETestMode>())).ToList();
                
                //Add first selection.
                products.Insert(0, new ProductItem(-1, _strSelOne, string.Empty, 0, ETestMode.None));

                //Bind Products.
                ProductComboB.DisplayMemberPath = "CompoundName";
                ProductComboB.SelectedIndex = 0;
                // A new collection is bound each time; FilterByProduct reads it back as an
                // ObservableCollection, and index 0 is the placeholder product.
                ProductComboB.ItemsSource = new ObservableCollection<ProductItem>(products);

                //Populate Tests.
                var testList = dbData.Descendants("Test");
                // Every Test element anywhere in the result is read. If parsing throws here,
                // products are already bound but _testsList keeps its previous value, which is
                // null on first load.
                _testsList = testList.Select(tstItem => new TestItem(tstItem.Attribute("testId").GetValue<long>(), tstItem.Attribute("testName").GetValue(), tstItem.Attribute("productId").GetValue<long>(), tstItem.Attribute("product").GetValue(), tstItem.Attribute("version").GetValue<long>(), tstItem.Attribute("mode").GetValue<ETestMode>(), tstItem.Attribute("totQuestions").GetValue<int>(), tstItem.Attribute("hrs").GetValue<int>(), tstItem.Attribute("min").GetValue<int>(), tstItem.Attribute("sec").GetValue<int>(), tstItem.Attribute("minScore").GetValue<long>(), tstItem.Attribute("multiApp").GetValue<bool>(), tstItem.Attribute("typeTest").GetValue<ETestRunType>(), tstItem.Attribute("templateFolder").GetValue())).ToList();
            }
            catch (Exception err)
            {
                // The error is logged, then shown modally under its own error code.
                _logger.ErrorExt("Error in TestSelection's OnPopulateGetPracticeTestsAsync() service", err);
                DialogFactory.CreateErrorDialog("Error in TestSelection's OnPopulateGetPracticeTestsAsync() service", err, "9987", true)
                             .ShowDialog();
            }
        }

        /// <summary>
        /// Validate.
        /// </summary>
        /// <returns></returns>
        private bool OnValidate()
        {
            // Index 0 is the "select one" placeholder in both lists.
            if (ProductComboB.SelectedIndex < 1)
            {
                // Index 0 is the placeholder and -1 means nothing is selected; both are rejected.
                ProductComboB.Focus();
                return false;
            }

            // The check fails only when both radios report a definite unchecked state. Focus then
            // goes to whichever radio is visible, Training first.
            if (TestingRadio.IsChecked != null && (!TestingRadio.IsChecked.Value && TrainingRadio.IsChecked != null && !TrainingRadio.IsChecked.Value))
            {
                if (TrainingRadio.Visibility == Visibility.Visible) TrainingRadio.Focus();
                else if (TestingRadio.Visibility == Visibility.Visible) TestingRadio.Focus();
                return false;
            }
            
            // As with products, the placeholder at index 0 and an empty selection both fail.
            if (TestPoolComboB.SelectedIndex < 1)
            {
                TestPoolComboB.Focus();
                return false;
            }

            // Passing here still leaves OnGoNext to make its own null checks on the selected
            // items.
            return true;
        }
    }
}
