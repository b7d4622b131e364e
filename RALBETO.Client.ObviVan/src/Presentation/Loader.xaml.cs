/*
 * Builds a test session before handing it to a runner window. On load, the validation-tool
 * setting, IsNewTest, IsTrialTest and the test's run type choose a build path. That path fetches
 * the user test, its questions and its XML guide through the practice-test or validation-tool
 * repository. The user-test XML becomes UserTest and the converted questions are stored on it.
 * Each question is then updated from its guide element, so questions must be assigned before the
 * guide is applied. Each step returns a success flag and message that is appended to the subtitle
 * label; on success OnGoNext opens the runner and closes this window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Presentation.ProjectBox;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;
using Screen = System.Windows.Forms.Screen;

namespace RALBETO.Client.ObviVan.Presentation
{
    public partial class Loader : WindowBase
    {
        #region [ Data Member(s) ]

        /// <summary>
        /// Three placeholders: error code, localized client-error text and method name. For
        /// example, ("LDR:0016-0", clientError, "InitPracticeTestGuide()") gives "LDR:0016-0 -
        /// clientError: 'InitPracticeTestGuide()' ", with a trailing space before any appended
        /// exception message.
        /// </summary>
        private const string STR_FORMAT = "{0} - {1}: '{2}' ";
        /// <summary>
        /// Injected repository, or null when none was passed; the PracticeTestContext and
        /// VToolContext properties fall back to the factory in that case.
        /// </summary>
        private readonly IPracticeTestRepository _practiceTestContext;
        private readonly IValidationToolRespository _vToolContext;
        /// <summary>
        /// The localized texts are read once in the constructor, after the locale change, and
        /// reused for progress lines and error messages.
        /// </summary>
        private readonly string _strClientError;
        private readonly string _strCreatingTest;
        private readonly string _strCreatingProject;
        private readonly string _strCreatingTrial;
        private readonly string _strCreatingGuide;
        private readonly string _strDone;
        private readonly string _strNotSupported;
        private readonly ILog _logger = LoggingService.Instance.GetLogger(typeof(Loader));

        #endregion // [ Data Member(s) ]

        #region [ Constructor(s) ]

        /// <summary>
        /// Both repositories are optional. Passing them lets callers supply their own
        /// implementations; leaving them null makes each property read ask the factory for one
        /// built on the session proxy.
        /// </summary>
        public Loader(IValidationToolRespository vToolRepository = null, IPracticeTestRepository practiceTestRepository = null)
        {
            _practiceTestContext = practiceTestRepository;
            _vToolContext = vToolRepository;

            // The resource manager is registered and the locale switched before any string is
            // looked up, so the fields below hold text in the client's configured culture.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager);
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);

            _strClientError = ResourceManagerService.GetResourceString("GlobalRsrc", "txtClientError");
            _strCreatingTest = ResourceManagerService.GetResourceString("GlobalRsrc", "txtCreatingTest");
            _strCreatingProject = ResourceManagerService.GetResourceString("GlobalRsrc", "txtCreatingProject");
            _strCreatingTrial = ResourceManagerService.GetResourceString("GlobalRsrc", "txtCreatingTrial");
            _strCreatingGuide = ResourceManagerService.GetResourceString("GlobalRsrc", "txtCreatingQuestions");
            _strDone = ResourceManagerService.GetResourceString("GlobalRsrc", "txtDone");
            _strNotSupported = ResourceManagerService.GetResourceString("GlobalRsrc", "txtNotSupported");
            InitializeComponent();

            // The stored setting is cast directly to the WPF FlowDirection enum, where 0 is
            // LeftToRight and 1 is RightToLeft.
            FlowDirection = (FlowDirection) ClientSettings.Instance.FlowDirection;
        }

        #endregion // [ Constructor(s) ]

        #region [ Propert(ies) ]

        public IPracticeTestRepository PracticeTestContext
        {
            // Without an injected repository the factory is called on every read, and CommObject
            // must already be set because its proxy is passed in.
            get { return _practiceTestContext ?? RepositoryFactory.Instance.CreatePracticeTestRepository(CommObject.UserProxyDataHandler.Proxy); }
        }

        public IValidationToolRespository VToolContext
        {
            // Same fallback as PracticeTestContext, for the validation-tool service.
            get { return _vToolContext ?? RepositoryFactory.Instance.CreateValidationToolRepository(CommObject.UserProxyDataHandler.Proxy); }
        }

        #endregion // [ Propert(ies) ]

        #region [ Event(s) Handler(s) ]

        /// <summary>
        /// Decision table for which builder runs. In validation-tool mode, a new non-trial test
        /// builds nothing, a new trial test uses BuildValidationTest, and a resumed test uses
        /// BuildTest. Otherwise a resumed test uses BuildTest, and a new trial Question test uses
        /// BuildTrialTest. A new non-trial Question or SpreadSheet test uses BuildNewTest, and a
        /// new non-trial ProjectBox or ProjectFile test uses BuildNewProjectTest. Any other
        /// combination, such as a new trial project test, starts no builder.
        /// </summary>
        private void winLoader_Loaded(object sender, RoutedEventArgs e)
        {
            // The returned value is not awaited, so the window layout below runs without waiting
            // for the directory call to finish.
            FileIoHelper.EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.MySampleDocumentsRoot);
            // The window covers only the primary monitor: its bounds set the size, the origin is
            // 0,0, and the borderless, non-resizable style keeps the layout fixed.
            Width = Screen.PrimaryScreen.Bounds.Width;
            Height = Screen.PrimaryScreen.Bounds.Height;
            Top = 0;
            Left = 0;
            WindowState = WindowState.Normal;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;

            if (ClientSettings.Instance.IsValidationTool)
            {
                // A new non-trial test in the validation tool returns without building anything,
                // so the loader stays open.
                if (IsNewTest && !IsTrialTest)
                {
                    return;
                }

                if (IsNewTest && IsTrialTest)
                {
                    BuildValidationTest();
                    return;
                }

                BuildTest();
                return;
            }
            // else not validation tool
            if (!IsNewTest)
            {
                BuildTest();
                return;
            }

            // Every new-test branch reads Test.TestRunType, so Test must be set whenever IsNewTest
            // is true outside the validation tool.
            if (IsTrialTest && Test.TestRunType == ETestRunType.Question)
            {
                BuildTrialTest();
                return;
            }

            if (!IsTrialTest && (Test.TestRunType == ETestRunType.Question || Test.TestRunType == ETestRunType.SpreadSheet))
            {
                BuildNewTest();
                return;
            }

            if (!IsTrialTest && (Test.TestRunType == ETestRunType.ProjectBox || Test.TestRunType == ETestRunType.ProjectFile))
            {
                BuildNewProjectTest();
                return;
            }
        }

        #endregion // [ Event(s) Handler(s) ]

        #region [ Private Method(s) ]

        /// <param Name="xml"></param>
        private UserTest GetUserTestFromXml(XElement xml)
        {
            long userTestId = 0;
            // Expected shape: the given element has a "test" child holding one or more "data"
            // elements, plus an optional "Result" child carrying userTestId.
            var testElem = xml.Element("test");
            var resultElem = xml.Element("Result");

            // Without a "test" element there is nothing to build and the caller receives null.
            if (testElem == null)
            {
                return null;
            }

            // get the user test id
            if (resultElem != null)
            {
                userTestId = resultElem.Attribute("userTestId").GetValue<long>();
            }

            // Every data element is projected, but only the first one is used below. Typed reads
            // such as version, status and minScore are converted by the GetValue extension.
            var testData = testElem.Elements("data").Select(
                item =>
                new
                {
                    testName = item.Attribute("testName").GetValue(),
                    product = item.Attribute("product").GetValue(),
                    category = item.Attribute("category").GetValue(),
                    version = item.Attribute("version").GetValue<long>(),
                    folder = item.Attribute("folder").GetValue(),
                    type = item.Attribute("type").GetValue(),
                    status = item.Attribute("status").GetValue<short>(),
                    mode = item.Attribute("mode").GetValue(),
                    minScore = item.Attribute("minScore").GetValue<long>(),
                    questions = item.Attribute("questions").GetValue(),
                    current = item.Attribute("current").GetValue(),
                    h = item.Attribute("hrs").GetValue<int>(),
                    m = item.Attribute("min").GetValue<int>(),
                    s = item.Attribute("sec").GetValue<int>(),
                    attempt = item.Attribute("attempt").GetValue(),
                    maxattempt = item.Attribute("maxAttempt").GetValue(),
                    canReview = item.Attribute("canReview").GetValue<bool>()
                }).ToList();

            var result = testData.FirstOrDefault();

            // A "test" element with no "data" child also yields null.
            if (result == null)
            {
                return null;
            }

            var remainingTime = new TestTime(result.h, result.m, result.s);
            var minScore = result.minScore;
            TypeTest type;
            ETestRunType testRunType;
            DetermineTestType(result.type, out type, out testRunType);
            var mode = DetermineMode(result.mode);
            // Mode "1" maps to NotTypeSet, and then the time is reset. For example, hrs=1, min=30,
            // sec=0 with mode "1" becomes 0:0:0, while the same time with mode "2" is kept.
            if (mode == ETestMode.NotTypeSet)
            {
                remainingTime = new TestTime(0, 0, 0);
            }
            var userTest = new UserTest(userTestId)
            {
                NaviMode = ENavigationMode.Exam,
                Name = result.testName,
                StrProducts = result.product,
                Category = result.category,
                Version = result.version,
                Folder = result.folder,
                Status = (ETestStatus)result.status,
                TestRunType = testRunType,
                Type = type,
                Mode = mode,
                MinScore = minScore,
                StrMinScore = $"{minScore} pts.",
                RemainingTime = remainingTime,
                NumberOfQuestions = Convert.ToInt32(result.questions),
                ReviewQuestions = result.canReview
            };

            // Attempt counts are set only when the text is non-blank; otherwise UserTest keeps its
            // own default. int.Parse throws on non-numeric text, and that exception reaches the
            // calling builder's catch.
            if (!result.attempt.IsBlank())
            {
                userTest.Attempt = int.Parse(result.attempt);
            }

            if (!result.maxattempt.IsBlank())
            {
                userTest.MaxAttempt = int.Parse(result.maxattempt);
            }

            // Project tests read nested elements from the first data element:
            // sampleDocs/sampledocs for sample documents and prjPoints/points for scoring. Every
            // level must exist and have child elements. XML names are case-sensitive, so the outer
            // sampleDocs and inner sampledocs are distinct.
            if ((userTest.TestRunType == ETestRunType.ProjectFile || userTest.TestRunType == ETestRunType.ProjectBox))
            {
                var dataElem = testElem.Element("data");

                if (dataElem != null && dataElem.HasElements)
                {
                    var sampleDocsElem = dataElem.Element("sampleDocs");

                    if (sampleDocsElem != null && sampleDocsElem.HasElements)
                    {
                        var sampledocsElem = sampleDocsElem.Element("sampledocs");

                        if (sampledocsElem != null && sampledocsElem.HasElements)
                        {
                            userTest.AddSampleDocs(sampledocsElem);
                        }
                    }

                    var pointsElem = dataElem.Element("prjPoints");
                    if (pointsElem != null && pointsElem.HasElements)
                    {
                        var pointElem = pointsElem.Element("points");
                        if (pointElem != null && pointElem.HasElements)
                        {
                            userTest.ProjectPoints = pointElem;
                        }
                    }
                }
            }

            // The product name is compared case-insensitively through ToLower. Unlike the project
            // block above, the outer sampleDocs element is passed in, and a project test for this
            // product goes through both blocks.
            if (userTest.StrProducts != null && userTest.StrProducts.ToLower() == "outlook")
            {
                try
                {
                    if (testElem.HasElements)
                    {
                        var dataElem = testElem.Element("data");
                        if (dataElem != null && dataElem.HasElements)
                        {
                            var sampleDocsElem = dataElem.Element("sampleDocs");
                            if (sampleDocsElem != null && sampleDocsElem.HasElements)
                            {
                                userTest.AddOutlookDocs(sampleDocsElem);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingExtentions.LogE(_logger, "Loader.GetUserTestFromXml() while trying to parse outlook sample docs", ex);
                }
            }
            return userTest;
        }

        /// <summary>
        /// The switches are stopped first, then a new root window is opened on the test selection
        /// page with the same session data, and this window closes.
        /// </summary>
        private void GoBack()
        {
            CommObject.StopSwitches();
            // The new root window receives the same AccessCode, CommObject and UserSigned values,
            // so the session carries over to the test selection page.
            var rootWindow = new RootWindow
            {
                AccessCode = AccessCode,
                CommObject = CommObject,
                UserSigned = UserSigned
            };
            rootWindow.Show();
            rootWindow.RootFrame.Navigate(new TestSelection());
            // Closing comes last, after the replacement window is shown and navigated.
            Close();
        }

        /// <summary>
        /// Requires UserTest.Questions and UserTest.PracticeTestTestGuide to be set. Every guide
        /// element must carry an "id" attribute, and on the numbering path a "displayOrder"
        /// attribute as well, because both are read or written without null checks.
        /// </summary>
        private void InitDisplayOrderAndRandomizeTestGuide()
        {
            // No questions means nothing to order or update.
            if (UserTest.Questions == null)
            {
                 return;
            }

            // Only new tests are reordered; a resumed test keeps the order already stored in its
            // guide.
            if (IsNewTest)
            {
                // A new practice-mode question test gets its guide replaced by
                // XTest.CreateRandomXmlTest, which also receives IsTrialTest.
                if (UserTest.Mode == ETestMode.TakePracticeTest && UserTest.TestRunType == ETestRunType.Question)
                {
                    UserTest.PracticeTestTestGuide = XTest.CreateRandomXmlTest(UserTest.PracticeTestTestGuide, IsTrialTest);
                }
                else
                {
                    // Other new tests are numbered in document order. The accumulator carries the
                    // last number given, so three elements get displayOrder 1, 2 and 3.
                    UserTest.PracticeTestTestGuide.Elements().Aggregate(0, (i, q) =>
                    {
                        int displayOrder = i + 1;
                        q.Attribute("displayOrder").SetValue(displayOrder);
                        return displayOrder;
                    });
                }
            }

            // Each question is matched to the guide element with the same id and updated from it.
            // When no element matches, FirstOrDefault passes null to Update.
            foreach (var item in UserTest.Questions)
            {
                var guideElement = UserTest.PracticeTestTestGuide.Elements().FirstOrDefault(e => 
                    e.Attribute("id").GetValue<int>() == item.Id);
                item.Update(guideElement);
            }
        }

        /// <param name="guide"></param>
        private Tuple<bool, string> InitPracticeTestGuide(XElement guide)
        {
            var result = false;
            var outOfSyncQuestionId = 0;

            try
            {
                // The guide is passed by ref, so the helper may replace the element; the code
                // below stores whatever element the helper leaves.
                var testGuideHelper = new TestGuideHelper(ref guide);
                testGuideHelper.CheckNavigation(ref outOfSyncQuestionId);

                UserTest.PracticeTestTestGuide = guide;
                // A positive id means CheckNavigation found a question whose state disagrees with
                // the guide; that question is refreshed through UserTest.
                if (outOfSyncQuestionId > 0)
                {
                    UserTest.UpdateQuestion(outOfSyncQuestionId);
                }
                UserTest.PracticeTestTestGuide = guide;
                InitDisplayOrderAndRandomizeTestGuide();

                result = true;
                return new Tuple<bool, string>(result, _strDone);
            }
            catch (Exception ex)
            {
                DialogFactory.CreateErrorDialog("An error occurred while initializing the xml test guide!", ex, "LDR:0016-0").ShowDialog();
                LoggingExtentions.LogE(_logger, string.Format(STR_FORMAT, "LDR:0016-0", _strClientError, "InitPracticeTestGuide()"), ex);
                return new Tuple<bool, string>(result, string.Format(STR_FORMAT, "LDR:0016-0", _strClientError, "InitPracticeTestGuide()"));
            }
        }

        /// <summary>
        /// Picks the runner from the run type and copies the session onto it. A null UserTest or an
        /// unsupported type returns before Close, leaving the loader open. An exception inside the
        /// try still reaches Close.
        /// </summary>
        private void OnGoNext()
        {
            try
            {
                if (UserTest == null)
                {
                    return;
                }

                WindowBase runner = null;

                // Question and SpreadSheet tests use QuestionTestRunner; ProjectBox and
                // ProjectFile tests use ProjectTestRunner. Any other type only shows the
                // not-supported dialog.
                if (UserTest.TestRunType == ETestRunType.Question)
                {
                    runner = new QuestionTestRunner();
                }
                else
                {
                    if (UserTest.TestRunType == ETestRunType.ProjectBox)
                    {
                        runner = new ProjectTestRunner();
                    }
                    else
                    {
                        if (UserTest.TestRunType == ETestRunType.ProjectFile)
                        {
                            runner = new ProjectTestRunner();
                        }
                        else
                        {
                            if (UserTest.TestRunType == ETestRunType.SpreadSheet)
                            {
                                runner = new QuestionTestRunner();
                            }
                            else
                            {
                                DialogFactory.CreateErrorDialog(_strNotSupported, "LDR:0018").ShowDialog();
                            }
                        }
                    }
                }

                if (runner == null)
                {
                    return;
                }

                // SelectedData is handed over only in validation-tool mode, where the validation
                // builders read it.
                if (ClientSettings.Instance.IsValidationTool)
                {
                    runner.SelectedData = SelectedData;
                }

                runner.IsTrialTest = IsTrialTest;
                runner.IsNewTest = IsNewTest;
                runner.UserSigned = UserSigned;
                runner.Test = Test;
                runner.UserTest = UserTest;
                runner.CommObject = CommObject;
                // The runner is shown before this window closes, so one window is always open.
                runner.Show();
            }
            catch (Exception)
            {
            }
            Close();
        }

        /// <summary>
        /// Basic ETestRunType determination for the creating string.
        /// </summary>
        private void SetUiCreateTestString()
        {
            // Chooses the run type from UserTest if set, otherwise from Test, otherwise Question.
            // The label is replaced, not appended to. For example, a ProjectFile test in the
            // validation tool shows "<creating project> - Validation Tool!" followed by a line
            // break.
            try
            {
                ETestRunType testRunType;
                if (UserTest != null)
                {
                    testRunType = UserTest.TestRunType;
                }
                else if (Test != null)
                {
                    testRunType = Test.TestRunType;
                }
                else
                {
                    testRunType = ETestRunType.Question;
                }

                switch (testRunType)
                {
                    case ETestRunType.Question:
                        // Only Question tests switch to the trial text when IsTrialTest is set.
                        LoaderSubTitleLabel.Content = (IsTrialTest ? $"{_strCreatingTrial}" : $"{_strCreatingTest}") +
                                                      (!ClientSettings.Instance.IsValidationTool ? "\r\n" : " - Validation Tool!\r\n");
                        break;
                    case ETestRunType.ProjectBox:
                        LoaderSubTitleLabel.Content = $"{_strCreatingProject}" +
                                                      (!ClientSettings.Instance.IsValidationTool ? "\r\n" : " - Validation Tool!\r\n");
                        break;
                    case ETestRunType.ProjectFile:
                        LoaderSubTitleLabel.Content = $"{_strCreatingProject}" +
                                                      (!ClientSettings.Instance.IsValidationTool ? "\r\n" : " - Validation Tool!\r\n");
                        break;
                    default:
                        LoaderSubTitleLabel.Content = $"{_strCreatingTest}" +
                                                      (!ClientSettings.Instance.IsValidationTool ? "\r\n" : " - Validation Tool!\r\n");
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, "LDR:0020 - Both the Test and UserTest are null. Therefore, cannot determine the test type nor get any selected test data.", ex);
            }
        }

        /// <summary>
        /// Converts validation-tool question entities into Question objects and stores them on
        /// UserTest. The word lists are copied without null checks. XElement.Parse throws on
        /// malformed XML, and with no catch here that exception reaches BuildValidationTest. When
        /// the method returns normally, it returns true.
        /// </summary>
        private Tuple<bool, string> VToolConvertAndAssignQuestionsToUserTest(IEnumerable<QuestionEntity> questions)
        {
            UserTest.Questions = questions.Select(item =>
            {
                var question = new Question(item.Id, item.Name)
                {
                    RedWords = item.RedWords.ToList(),
                    GreenWords = item.GreenWords.ToList(),
                    PurpleWords = item.PurpleWords.ToList(),
                    OrangeWords = item.OrangeWords.ToList(),
                    BlueWords = item.BlueWords.ToList(),
                    BlackWords = item.BlackWords.ToList(),
                    Script = SelectedData.Questions.Where(s => s.Id == item.Id).Select(sc => sc.Script).FirstOrDefault(),
                    SampleDocsFolder = item.SampleDocsFolder,
                    Version = item.Version,
                };

                question.SetOfficeApp(item.App);
                // Sample documents and points arrive as XML text and are parsed only when
                // non-blank; otherwise the setters are not called.
                if (!item.XSampleDocs.IsBlank())
                {
                    question.SetSampleDocs(XElement.Parse(item.XSampleDocs));
                }
                if (!item.XPoints.IsBlank())
                {
                    question.SetInstructions(XElement.Parse(item.XPoints));
                }
                return question;
            }).Cast<IQuestion>().ToList();

            return new Tuple<bool, string>(true, _strDone);
        }

        private async Task<Tuple<bool, string>> VToolGetXmlGuideAndInititialize()
        {
            try
            {
                // The guide request sends the selected test id and the question-id XML as a
                // string, the same ids used for fetching the questions.
                var vToolXmlResponse = await VToolContext.GetGuideFromUserTest(SelectedData.TestValue.Id, SelectedData.QuestionIdsXml.ToString());

                // A null response fails with "ERROR LDR:0023-0" and no dialog; the caller shows
                // the message in the subtitle.
                if (vToolXmlResponse == null)
                {
                    LoggingExtentions.LogE(_logger, "LDR:0023-0");
                    return new Tuple<bool, string>(false, "ERROR LDR:0023-0");
                }

                // The result of the guide initialization is returned, so a failure stops the run.
                // That method already shows its own error dialog.
                return InitPracticeTestGuide(vToolXmlResponse);
            }
            catch (Exception ex)
            {
                DialogFactory.CreateErrorDialog("An error occurred while obtaining the xml test guide!", ex, "LDR:0023-1").ShowDialog();
                LoggingExtentions.LogE(_logger, string.Format(STR_FORMAT, "LDR:0023-1", _strClientError, "VToolGetXmlGuideAndInititialize()"), ex);
                return new Tuple<bool, string>(false, string.Format(STR_FORMAT, "LDR:0023-1", _strClientError, "VToolGetXmlGuideAndInititialize()") + ex.Message);
            }
        }

        /// <summary>
        /// Gets the trial test from service, convert it to user test.
        /// </summary>
        public async Task<Tuple<bool, string>> ClientStartTrialTest()
        {
            var testId = Test.Id;

            XmlDataResponse getTrialTestResult;
            try
            {
                getTrialTestResult = await PracticeTestContext.RunTrialTestAsync(testId, ClientSettings.Instance.Language);

                if (getTrialTestResult == null || getTrialTestResult.Data == null)
                {
                    LoggingExtentions.LogE(_logger, "ERROR LDR:0010-0");
                    return new Tuple<bool, string>(false, "ERROR LDR:0010-0");
                }

                UserTest = GetUserTestFromXml(getTrialTestResult.Data);
            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, ex.Message);
            }

            if (UserTest == null)
            {
                LoggingExtentions.LogE(_logger, "ERROR LDR:0010-1");
                return new Tuple<bool, string>(false, "ERROR LDR:0010-1");
            }

            try
            {
                var getXmlGuideFromTrialTestAsyncResult = await PracticeTestContext.GetXmlGuideFromTrialTestAsync(testId);

                if (getXmlGuideFromTrialTestAsyncResult == null || getXmlGuideFromTrialTestAsyncResult.Data == null)
                {
                    LoggingExtentions.LogE(_logger, "ERROR LDR:0010-2 => PracticeTestContext.GetXmlGuideFromTrialTestAsync( testId )");
                    return new Tuple<bool, string>(false, "ERROR LDR:0010-2");
                }

                UserTest.PracticeTestTestGuide = getXmlGuideFromTrialTestAsyncResult.Data;
            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, $"{string.Format(STR_FORMAT, "LDR:0010-3", _strClientError, "GetXmlGuideFromTrialTestAsync-Process")}", ex);
            }

            try
            {
                var getQuestionsFromTrialTestAsyncResult = await PracticeTestContext.GetQuestionsFromTrialTestAsync(testId, ClientSettings.Instance.Language, UserTest.PracticeTestTestGuide);

                if (getQuestionsFromTrialTestAsyncResult == null || getQuestionsFromTrialTestAsyncResult.Data == null)
                {
                    LoggingExtentions.LogE(_logger, "ERROR LDR:0010-4 -  PracticeTestContext.GetQuestionsFromTrialTestAsync( testId, ClientSettings.Instance.Language, UserTest.PracticeTestTestGuide ) service returned null");
                    return new Tuple<bool, string>(false, "ERROR LDR:0010-4");
                }

                ClientConvertAndAssignQuestionsToUserTest(getQuestionsFromTrialTestAsyncResult.Data);

                InitDisplayOrderAndRandomizeTestGuide();
                return new Tuple<bool, string>(true, _strDone);
            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, $"{string.Format(STR_FORMAT, "LDR:0010-5", _strClientError, "GetQuestions-Process")}", ex);
                return new Tuple<bool, string>(false, string.Format(STR_FORMAT, "LDR:0010-5", _strClientError, "GetQuestions-Process") + ex.Message);
            }
        }

        /// <summary>
        /// Gets the complete New Test 
        /// </summary>
        private async Task<Tuple<bool, string>> ClientStartNewTest()
        {
            try
            {
                // Accessibility support is requested only when the setting is both enabled and
                // active.
                var bTryAda = ClientSettings.Instance.IsAdaEnabled && ClientSettings.Instance.IsAdaActive;

                // Needs UserSigned, Test and AccessCode to be set; a NullReferenceException from
                // any of them is caught and logged below, and the null check on UserTest then ends
                // the build.
                var getNewTestResult = await PracticeTestContext.RunNewTestAsync(UserSigned.Id, Test.Id, AccessCode.Id, ClientSettings.Instance.Language, bTryAda);

                if (getNewTestResult == null || getNewTestResult.Data == null)
                {
                    LoggingExtentions.LogE(_logger, "ERROR LDR:0009-0");
                    return new Tuple<bool, string>(false, "ERROR LDR:0009-0");
                }

                UserTest = GetUserTestFromXml(getNewTestResult.Data);
            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, $"ERROR LDR:0009-2", ex);
            }

            if (UserTest == null)
            {
                LoggingExtentions.LogE(_logger, "ERROR LDR:0009-1");
                return new Tuple<bool, string>(false, "ERROR LDR:0009-1");
            }

            try
            {
                // Questions are fetched by the UserTestId that the server assigned in the response
                // above.
                var getQuestionsFromTestTakenResult = await PracticeTestContext.GetQuestionsFromTestTakenAsync(UserTest.UserTestId, ClientSettings.Instance.Language);

                if (getQuestionsFromTestTakenResult == null || getQuestionsFromTestTakenResult.Data == null)
                {
                    LoggingExtentions.LogE(_logger, "ERROR LDR:0009-3");
                    return new Tuple<bool, string>(false, "ERROR LDR:0009-3");
                }

                // The conversion's own flag and message become the result, so a conversion failure
                // is reported as LDR:0006-0.
                return ClientConvertAndAssignQuestionsToUserTest(getQuestionsFromTestTakenResult.Data);

            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, $"{string.Format(STR_FORMAT, "LDR:0009-4", _strClientError, "Loader.ClientStartNewTest()")}", ex);
                return new Tuple<bool, string>(false, string.Format(STR_FORMAT, "LDR:0009-4", _strClientError, "Loader.ClientStartNewTest()") + ex.Message);
            }
        }

        /// <summary>
        /// Converts the questions and assign them to UserTest.
        /// </summary>
        /// <param name="questions"></param>
        private Tuple<bool, string> ClientConvertAndAssignQuestionsToUserTest(List<IQuestion> questions)
        {
            try
            {
                // Select is lazy: the conversions run inside the List constructor below, so their
                // exceptions are still caught here and UserTest.Questions keeps its previous
                // value.
                var ls = questions.Select(i =>
                {
                    var question = new Question(i.Id, i.Name)
                    {
                        Script = i.Script,
                        SampleDocsFolder = i.SampleDocsFolder,
                        Version = i.Version
                    };

                    question.RedWords = i.RedWords == null ? null : i.RedWords.ToList();
                    question.GreenWords = i.GreenWords == null ? null : i.GreenWords.ToList();
                    question.PurpleWords = i.PurpleWords == null ? null : i.PurpleWords.ToList();
                    question.OrangeWords = i.OrangeWords == null ? null : i.OrangeWords.ToList();
                    question.BlueWords = i.BlueWords == null ? null : i.BlueWords.ToList();
                    question.BlackWords = i.BlackWords == null ? null : i.BlackWords.ToList();

                    question.SetOfficeApp(i.App);
                    question.SetSampleDocs(i.XSampleDocs);
                    question.SetInstructions(i.XPoints);
                    return question;
                });
                UserTest.Questions = new List<IQuestion>(ls);
                return new Tuple<bool, string>(true, _strDone);
            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, string.Format(STR_FORMAT, "LDR:0006-0", _strClientError, "ClientConvertAndAssignQuestionsToUserTest()"), ex);
                return new Tuple<bool, string>(false, string.Format(STR_FORMAT, "LDR:0006-0", _strClientError, "ClientConvertAndAssignQuestionsToUserTest()"));
            }
        }

        /// <summary>
        /// Fetch Xml test guide from service, then initialize the ui to display it.
        /// </summary>
        private async Task<Tuple<bool, string>> ClientGetXmlGuideAndInitialize()
        {
            try
            {
                // The guide is requested by UserTestId, so UserTest must already be built.
                var getXmlGuideFromUserTestXmlResult = await PracticeTestContext.GetXmlGuideFromUserTestAsync(UserTest.UserTestId);

                if (getXmlGuideFromUserTestXmlResult == null || getXmlGuideFromUserTestXmlResult.Data == null)
                {
                    LoggingExtentions.LogE(_logger, "ERROR LDR:0007-0");
                    return new Tuple<bool, string>(false, "ERROR LDR:0007-0");
                }

                // InitPracticeTestGuide catches its own exceptions and returns false, so its tuple
                // is passed straight back.
                return InitPracticeTestGuide(getXmlGuideFromUserTestXmlResult.Data);
            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, string.Format(STR_FORMAT, "LDR:0007-1", _strClientError, "ClientGetXmlGuideAndInitialize()"), ex);
                return new Tuple<bool, string>(false, string.Format(STR_FORMAT, "LDR:0007-1", _strClientError, "ClientGetXmlGuideAndInitialize()") + ex.Message);
            }
        }

        #endregion // [ Private Method(s) ]

        #region [ Public ]

        /// <summary>
        /// On success OnGoNext opens the runner and closes this window; when the build fails, the
        /// window navigates back.
        /// </summary>
        private async void BuildNewProjectTest()
        {
            LoaderSubTitleLabel.Content = $"{_strCreatingProject}\r\n";
            try
            {
                // The validation tool never builds new project tests. The return skips GoBack
                // too.
                if (ClientSettings.Instance.IsValidationTool)
                {
                    return;
                }

                // Each step's message is appended below. A full success reads "creating project",
                // "done", "creating questions", "done" on successive lines before OnGoNext runs;
                // any false result falls through to GoBack.
                var getNewTestResult = await ClientStartNewTest();

                LoaderSubTitleLabel.Content += $"{getNewTestResult.Item2}\r\n";
                if (getNewTestResult.Item1)
                {
                    LoaderSubTitleLabel.Content += $"{_strCreatingGuide}\r\n";
                    var getGuideFromUserTestResult = await ClientGetXmlGuideAndInitialize();

                    LoaderSubTitleLabel.Content += $"{getGuideFromUserTestResult.Item2}";
                    if (getGuideFromUserTestResult.Item1)
                    {
                        OnGoNext();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DialogFactory.CreateErrorDialog("An error occured while building the project practice test!", ex, "LDR:0001").ShowDialog();
                LoggingExtentions.LogE(_logger, "LDR:0001-0", ex);
            }
            GoBack();
        }

        /// <summary>
        /// Same flow as BuildNewProjectTest with the test header and LDR:0002. It is async void and
        /// started from the Loaded handler, so all failures must be handled inside it.
        /// </summary>
        private async void BuildNewTest()
        {
            LoaderSubTitleLabel.Content = $"{_strCreatingTest}\r\n";
            try
            {
                // As with projects, returning here also skips GoBack.
                if (ClientSettings.Instance.IsValidationTool)
                {
                    return;
                }

                var getNewTestResult = await ClientStartNewTest();
                LoaderSubTitleLabel.Content += $"{getNewTestResult.Item2}\r\n";

                if (getNewTestResult.Item1)
                {
                    LoaderSubTitleLabel.Content += $"{_strCreatingGuide}\r\n";
                    var getGuideFromUserTestResult = await ClientGetXmlGuideAndInitialize();

                    LoaderSubTitleLabel.Content += $"{getGuideFromUserTestResult.Item2}";
                    if (getGuideFromUserTestResult.Item1)
                    {
                        OnGoNext();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DialogFactory.CreateErrorDialog("An error occured while building the practice test!", ex, "LDR:0002").ShowDialog();
                LoggingExtentions.LogE(_logger, "LDR:0002-0", ex);
            }
            GoBack();
        }

        /// <summary>
        /// Resumes an existing user test: UserTest, with its UserTestId, must already be set.
        /// Questions are loaded first, then the guide is applied to them. Failures log and return
        /// without opening a runner, and this method has no GoBack step.
        /// </summary>
        private async void BuildTest()
        {
            SetUiCreateTestString();
            try
            {
                var getQuestionsFromTestTakenResult = await PracticeTestContext.GetQuestionsFromTestTakenAsync(UserTest.UserTestId, ClientSettings.Instance.Language);

                // A null response logs LDR:0003-1 and adds nothing to the subtitle.
                if (getQuestionsFromTestTakenResult == null || getQuestionsFromTestTakenResult.Data == null)
                {
                    LoggingExtentions.LogE(_logger, "LDR:0003-1");
                    return;
                }
                var getQuestionRes = ClientConvertAndAssignQuestionsToUserTest(getQuestionsFromTestTakenResult.Data);
                LoaderSubTitleLabel.Content += $"{getQuestionRes.Item2}\r\n";

                if (!getQuestionRes.Item1)
                {
                    return;
                }

                LoaderSubTitleLabel.Content += $"{_strCreatingGuide}\r\n";
                var initGuideRes = await ClientGetXmlGuideAndInitialize();
                LoaderSubTitleLabel.Content += $"{initGuideRes.Item2}";
                if (initGuideRes.Item1)
                {
                    OnGoNext();
                }
            }
            catch (Exception ex)
            {
                LoggingExtentions.LogE(_logger, "LDR:0003-2", ex);
                DialogFactory.CreateErrorDialog("An error occured while building the practice test!", ex, "LDR:0003-2").ShowDialog();
            }
        }

        /// <summary>
        /// ClientStartTrialTest does all fetching, conversion and ordering; this method only
        /// reports progress and opens the runner on success.
        /// </summary>
        private async void BuildTrialTest()
        {
            SetUiCreateTestString();

            try
            {
                if (ClientSettings.Instance.IsValidationTool)
                {
                    return;
                }
                var clientStartTrialTestResult = await ClientStartTrialTest();

                LoaderSubTitleLabel.Content += $"{clientStartTrialTestResult.Item2}\r\n";
                // On failure the error code is already on the label and the loader remains without
                // a runner.
                if (!clientStartTrialTestResult.Item1)
                {
                    return;
                }

                LoaderSubTitleLabel.Content += $"{_strDone}\r\n";
                OnGoNext();
            }
            catch (Exception ex)
            {
                DialogFactory.CreateErrorDialog("An error occured while building a trial test", ex, "LDR:0004").ShowDialog();
                LoggingExtentions.LogE(_logger, "LDR:0004-0", ex);
            }
        }

        /// <summary>
        /// Builds a validation-tool test from SelectedData: the test comes from the service, the
        /// questions from the selected question ids, then the guide. Progress and error codes
        /// LDR:0005-0/1 are appended to the subtitle.
        /// </summary>
        private async void BuildValidationTest()
        {
            LoaderSubTitleLabel.Content = $"{_strCreatingTest} - Validation Tool!\r\n";
            try
            {
                // Test.Id is cast to int for this service, and the language comes from the
                // selected language's prefix rather than the client setting.
                var getTestFromVToolServiceResult = await VToolContext.RunTest((int)Test.Id, SelectedData.LanguageValue.Prefix);

                if (getTestFromVToolServiceResult == null)
                {
                    LoggingExtentions.LogE(_logger, "LDR:0005-0");
                    LoaderSubTitleLabel.Content += "ERROR LDR:0005-0\n";
                    return;
                }

                UserTest = GetUserTestFromXml(getTestFromVToolServiceResult);

                if (UserTest == null)
                {
                    LoggingExtentions.LogE(_logger, "LDR:0005-1");
                    LoaderSubTitleLabel.Content += "ERROR LDR:0005-1\n";
                    return;
                }

                // Questions are requested with the same question-id XML that the guide request
                // later sends, so each question has a matching guide element.
                var questions = await VToolContext.GetTestQuestionsFromGuide(SelectedData.TestValue.Id, SelectedData.LanguageValue.Prefix, SelectedData.QuestionIdsXml.ToString());
                var getQuestionRes = VToolConvertAndAssignQuestionsToUserTest(questions);
                LoaderSubTitleLabel.Content += $"{getQuestionRes.Item2}\r\n";

                if (!getQuestionRes.Item1)
                {
                    return;
                }

                // From here IsTrialTest is true, which InitDisplayOrderAndRandomizeTestGuide
                // passes to XTest.CreateRandomXmlTest and OnGoNext hands to the runner.
                IsTrialTest = true;

                LoaderSubTitleLabel.Content += $"{_strCreatingGuide}\n";
                var initGuide = await VToolGetXmlGuideAndInititialize();
                LoaderSubTitleLabel.Content += $"{initGuide.Item2}\n";

                if (initGuide.Item1)
                {
                    OnGoNext();
                }
            }
            catch (Exception ex)
            {
                DialogFactory.CreateErrorDialog("An error occured while building a validation tool test", ex, "LDR:0005-2").ShowDialog();
                LoggingExtentions.LogE(_logger, "LDR:0005-2", ex);
            }
        }

        /// <summary>
        /// Maps the server's mode code: "1" is NotTypeSet, "2" is TakePracticeTest, and anything
        /// else, including null or empty, is WebLogGraded.
        /// </summary>
        private static ETestMode DetermineMode(string mode)
        {
            switch (mode)
            {
                case "1":
                    return ETestMode.NotTypeSet;
                case "2":
                    return ETestMode.TakePracticeTest;
                default:
                    return ETestMode.WebLogGraded;
            }
        }

        /// <summary>
        /// Maps the server's test type text to the displayed type and the run type (shared with
        /// ConfirmTest.GetTestType).
        /// </summary>
        private static void DetermineTestType(string typeText, out TypeTest type, out ETestRunType runType)
        {
            // Both outputs are set by TypeTest.FromServerType; GetUserTestFromXml stores them as
            // Type and TestRunType.
            TypeTest.FromServerType(typeText, out type, out runType);
        }

        #endregion // [ Public ]
    }
}
