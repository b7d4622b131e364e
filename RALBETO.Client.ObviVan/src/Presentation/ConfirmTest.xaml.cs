/*
 * Shows a test's details for confirmation before it starts, either for a new test already held in
 * Test or for a saved test fetched from the practice-test repository by UserTestId. On load the
 * page sets the window title, then either fills the labels from Test and requests the note, or
 * awaits the saved test's XML, builds a UserTest from its first "data" element, shows it, requests
 * the note and may move straight on to the instructions. Both display paths write shared state on
 * RootWnd (UserTest, Test, IsNewTest). Back returns to TestSelection or SavedTest depending on the
 * text passed at construction, and Next opens TestInstructions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Entities.Data;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.Presentation
{
    public partial class ConfirmTest
    {
        #region Members
        
        /// <summary>
        /// Assigned in the parameterless constructor, which the other two constructors chain to, so
        /// it is set for every instance.
        /// </summary>
        private readonly ILog _logger;
        private readonly string _strClientError;
        /// <summary>
        /// Set only by the repository constructor; when it stays null, PracticeTestContext falls
        /// back to the repository factory.
        /// </summary>
        private readonly IPracticeTestRepository _practiceTestContext;

        private readonly string _strTitle;
        /// <summary>
        /// Set only by the string constructor and read by BackCmd_OnClick to choose the page to
        /// return to.
        /// </summary>
        private readonly string _whereComeFrom;
        /// <summary>
        /// Built by GetDataSavedTest from the server response and then shown through
        /// DisplayTestData.
        /// </summary>
        private UserTest _selectedTest;
        
        #endregion

        #region Constructors

        public ConfirmTest()
        {
            // The resource strings are read before InitializeComponent, so they are ready before
            // any XAML handler can run.
            _strTitle = GlobalRsrc.titleTestSelection;
            _strClientError = GlobalRsrc.txtClientError;

            InitializeComponent();
            
            // Initialize
            _logger = LoggingService.Instance.GetLogger(typeof(ConfirmTest));
            // The enum cast converts by numeric value, so the setting's values must match those of
            // System.Windows.FlowDirection.
            FlowDirection = (System.Windows.FlowDirection)ClientSettings.Instance.FlowDirection;
        }
        public ConfirmTest(IPracticeTestRepository ptRepository = null)
            : this()
        {
            _practiceTestContext = ptRepository;
        }
        public ConfirmTest(string whereComeFrom) : this()
        {
            _whereComeFrom = whereComeFrom;
        }
        
        #endregion

        #region Properties
        
        /// <summary>
        /// Gets the practice test service context.
        /// </summary>
        /// <value>
        /// The practice test context.
        /// </value>
        public IPracticeTestRepository PracticeTestContext  
        { 
            get
            {
                // Without an injected repository, every read of this property calls the factory
                // again with the proxy from RootWnd.CommObject; GetDataSavedTest and GetTestNote
                // each read it.
                return _practiceTestContext ?? Data.RepositoryFactory.Instance.CreatePracticeTestRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy);
            }
        }
        
        #endregion

        void BackCmd_OnClick(object sender, RoutedEventArgs e)
        {
            // Contains is case-sensitive, so only text holding lowercase "code" goes back to
            // TestSelection; any other value goes to SavedTest.
            if (!_whereComeFrom.IsBlank() && _whereComeFrom.Contains("code"))
            {
                RootWnd.RootFrame.Navigate(new TestSelection());
            }
            else
            {
                RootWnd.RootFrame.Navigate(new SavedTest());                
            }            
        }
        /// <summary>
        /// The test data are loaded without awaiting; the note is asked for once the test's id is
        /// known (at once for a new test, after the load for a saved one).
        /// </summary>
        void ConfirmTestPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Controls Display
            RootWnd.LogoImg.Visibility = Visibility.Collapsed;
            // The title text is shown in place of the logo while this page is active.
            RootWnd.TitleText.Visibility = Visibility.Visible;
            RootWnd.TitleText.Text = _strTitle;

            // Get Test Information
            if (IsNewTest)
            {
                // GetDataTest runs synchronously and rethrows its errors, whereas GetTestNote is
                // started without being awaited.
                GetDataTest();
                // Get Test Note
                GetTestNote();
            }
            else
            {
                GetDataSavedTest();
            }
        }
        void NextCmd_OnClick(object sender, RoutedEventArgs e)
        {
            // Uses the same navigation as SwitchServer, so the user reaches the same page that the
            // automatic path opens.
            RootWnd.RootFrame.Navigate(new TestInstructions(false));
        }

        /// <summary>
        /// The server sends the mode as text: "1" gives Study, "2" gives Timed, and anything else,
        /// such as "0" or an empty string, gives Practice.
        /// </summary>
        public ETestMode DetermineMode(string mode)
        {
            switch (mode)
            {
                case "1":
                    return ETestMode.Study;
                case "2":
                    return ETestMode.Timed;
                default:
                    return ETestMode.Practice;
            }
        }

        /// <summary>
        /// Maps the server's test type text to the displayed type and the run type (shared with
        /// Loader.DetermineTestType).
        /// </summary>
        public void GetTestType(string typeText, out TypeTest type, out ETestRunType runType)
        {
            TypeTest.FromServerType(typeText, out type, out runType);
        }

        #region Private Area

        /// <summary>
        /// Stores the saved test in RootWnd.UserTest and clears RootWnd.Test, so the window holds
        /// only this test.
        /// </summary>
        private void DisplayTestData(UserTest test)
        {
            RootWnd.UserTest = test;
            RootWnd.Test = null;
            // Removes every occurrence of the literal "(Default)"; for example "Word (Default)"
            // becomes "Word ", keeping the space.
            LblTestData.Content = test.Name.Replace("(Default)", "");
            LblQuestionsData.Content = Convert.ToString(test.NumberOfQuestions);
            LblProductData.Content = test.StrProducts;
            LblCategoryData.Content = test.Category;
            LblTypeData.Content = test.Type.Name;
            LblModeData.Content = test.Mode;
            LblScoreData.Content = test.StrMinScore;
            LblTimeData.Content = test.RemainingTime.ToString();
        }
        /// <summary>
        /// Unlike the UserTest overload, this one leaves RootWnd.Test unchanged and marks the
        /// window's test as new.
        /// </summary>
        private void DisplayTestData(Test test)
        {            
            RootWnd.UserTest = null;
            RootWnd.IsNewTest = true;
            LblTestData.Content = test.Name.Replace("(Default)", "");
            LblQuestionsData.Content = Convert.ToString(test.NumberOfQuestions);
            LblProductData.Content = test.StrProducts;
            LblCategoryData.Content = test.Category;
            LblTypeData.Content = test.Type.Name;
            LblModeData.Content = test.Mode;
            LblScoreData.Content = test.StrMinScore;
            LblTimeData.Content = test.RemainingTime.ToString();
        }

        private async void GetDataSavedTest()
        {
            try
            {
                // The await resumes on the page's context, so the labels can be set afterwards;
                // because the method is async void, errors are handled by its own catch.
                var response = await PracticeTestContext.GetSavedTestDataAsync(UserTestId, ClientSettings.Instance.CurrentLanguagePrefix);
                
                if (response == null) return;

                // Query                
                var query = from item in response.Data.Elements("data")
                            select new
                            {
                                // The query runs lazily; the FirstOrDefault below reads only the
                                // first "data" element, and any later ones are never parsed.
                                TestId = item.Attribute("testId").GetValue<long>(),
                                TestName = item.Attribute("testName").GetValue(),
                                Product = item.Attribute("product").GetValue(),
                                Category = item.Attribute("category").GetValue(),
                                Version = item.Attribute("version").GetValue<long>(),
                                Folder = item.Attribute("folder").GetValue(),
                                Type = item.Attribute("type").GetValue(),
                                Status = item.Attribute("status").GetValue<ETestStatus>(),
                                Mode = item.Attribute("mode").GetValue(),
                                Score = item.Attribute("minScore").GetValue<int>(),
                                Questions = item.Attribute("questions").GetValue<int>(),
                                h = item.Attribute("hrs").GetValue<int>(),
                                m = item.Attribute("min").GetValue<int>(),
                                s = item.Attribute("sec").GetValue<int>(),
                                attempt = item.Attribute("attempt").GetValue<int>(),
                                maxAttempt = item.Attribute("maxAttempt").GetValue<int>(),
                                canReview = item.Attribute("canReview").GetValue<bool>()
                            };

                var result = query.FirstOrDefault();

                // No "data" element in the response means nothing is shown and no navigation
                // happens.
                if (result == null) return;

                // Parsing                
                var minScore = result.Score;
                TypeTest type;
                ETestRunType testRunType;
                GetTestType(result.Type, out type, out testRunType);
                var mode = DetermineMode(result.Mode);                
                // In Study mode the clock is zeroed whatever the server sends; for example mode
                // "1" with hrs=1, min=30 gives 0:0:0.
                var remainingTime = mode == ETestMode.Study ? new TestTime(0, 0, 0) : new TestTime(result.h, result.m, result.s);

                // The constructor receives UserTestId, while Id is then set to the server's
                // testId, which is the value the note request later uses.
                _selectedTest = new UserTest(UserTestId) { ReviewQuestions = result.canReview };
                _selectedTest.AddAttempts(result.maxAttempt, result.attempt);
                _selectedTest.NaviMode = ENavigationMode.Lock;                
                _selectedTest.Id = result.TestId;                
                _selectedTest.Name = result.TestName;
                _selectedTest.StrProducts = result.Product;
                _selectedTest.Category = result.Category;
                _selectedTest.Version = result.Version;
                _selectedTest.Folder = result.Folder;
                _selectedTest.Status = result.Status;
                _selectedTest.Type = type;
                _selectedTest.TestRunType = testRunType;
                _selectedTest.Mode = mode;
                _selectedTest.MinScore = minScore;
                // The suffix is fixed text regardless of language; for example minScore 700 gives
                // "700 pts.".
                _selectedTest.StrMinScore = string.Format("{0} pts.", minScore);
                _selectedTest.RemainingTime = remainingTime;
                _selectedTest.NumberOfQuestions = result.Questions;

                // Project / Outlook Test
                XElement testSampleDocs = null;
                // For Project and ProdOnly tests the sample documents sit at
                // data/sampleDocs/sampledocs and the objectives at data/prjPoints/points; any
                // missing or childless level silently skips that part.
                if ((_selectedTest.TestRunType == ETestRunType.Project) ||
                    (_selectedTest.TestRunType == ETestRunType.ProdOnly))
                {                    
                    // Element("data") returns the first "data" child, the same element the query
                    // above read.
                    var col = response.Data.Element("data");
                    if (col != null && col.HasElements)
                    {
                        var sampleDocsEl = col.Element("sampleDocs");
                        if (sampleDocsEl != null && sampleDocsEl.HasElements)
                        {
                            testSampleDocs = sampleDocsEl.Element("sampledocs");
                            if (testSampleDocs != null && (testSampleDocs.HasElements))
                            {
                                _selectedTest.AddSampleDocs(testSampleDocs);
                            }
                        }

                        // Get Objectives (Project Test)
                        var prjPointsEl = col.Element("prjPoints");
                        if (prjPointsEl != null && prjPointsEl.HasElements)
                        {
                            var objs = prjPointsEl.Element("points");

                            if (objs != null && objs.HasElements)
                            {
                                _selectedTest.ProjectPoints = objs;
                            }
                        }
                    }
                }
                else if (_selectedTest.StrProducts.ToLower() == "outlook")
                {
                    var col = response.Data.Element("data");
                    if (col != null && col.HasElements)
                    {
                        var data = response.Data.Element("data");
                        if (data != null)
                        {
                            // Unlike the project path, the Outlook path passes the sampleDocs
                            // element itself, not a nested sampledocs child.
                            testSampleDocs = data.Element("sampleDocs");
                        }
                        if (testSampleDocs != null && (testSampleDocs.HasElements))
                        {
                            _selectedTest.AddOutlookDocs(testSampleDocs);
                        }
                    }
                }
                
                DisplayTestData(_selectedTest);
                // GetTestNote returns at its first await, so SwitchServer may navigate away before
                // the note arrives.
                GetTestNote();
            }
            catch (Exception ex)
            {
                // The code CFT:0005 tags this log entry as a failure of the saved-test load.
                _logger.LogE(string.Format("{0} - {1}: '{2}'", "CFT:0005", _strClientError, "SavedTest-Service"), ex);
                // Like a missing response, a failed load keeps the page here.
                return;
            }

            // Runs only after a successful load; unless StopAtConfirm is set the page moves
            // straight on to the instructions.
            SwitchServer();
        }
        /// <summary>
        /// If Test is null nothing is displayed; errors are wrapped with code CFT:0006 and rethrown
        /// to the Loaded handler instead of being logged.
        /// </summary>
        private void GetDataTest()
        {
            try
            {
                if (Test != null)
                {
                    DisplayTestData(Test);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} - {1}: '{2}'", "CFT:0006", _strClientError, "GetDataSavedTest-Service"), ex);
            }
        }
        private async void GetTestNote()
        {
            try
            {
                // Test takes priority over UserTest. For a saved test, GetTestNote runs after the
                // load has set UserTest with the test's id; if both are null, the error is caught
                // and logged.
                var testId = Test != null ? Test.Id : UserTest.Id;

                // The note is requested in the current client language using its prefix from
                // ClientSettings.
                var response = await PracticeTestContext.GetNoteAsync(testId, ClientSettings.Instance.CurrentLanguagePrefix);

                if (response == null) return;

                // Only the first "note" element's Text attribute is used; if there is none,
                // TestNoteText keeps its current text.
                if (response.Data != null)
                {
                    var note = (from n in response.Data.Elements("note")
                                select new { Note = n.Attribute("Text").GetValue() }).FirstOrDefault();
                    if (note != null)
                        TestNoteText.Text = note.Note;
                }
            }
            catch (Exception ex)
            {
                // Note failures are only logged with code CFT:0007, so the page stays usable
                // without a note.
                _logger.LogE(string.Format("{0} - {1}: '{2}'", "CFT:0007", _strClientError, "GetTestNote-Service"), ex);
            }
        }
        private void SwitchServer()
        {
            // When StopAtConfirm is set, the user stays on this page and continues with the Next
            // button.
            if (!RootWnd.CommObject.StopAtConfirm)
            {
                RootWnd.RootFrame.Navigate(new TestInstructions(false));
            }
        }

        #endregion
    }
}
