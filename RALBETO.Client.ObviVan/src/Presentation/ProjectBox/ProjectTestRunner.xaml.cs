/*
 * Runs a timed Office project test in a window that can dock to the top or bottom of the screen as
 * an appbar. On load it takes its theme from the current question's Office app, shows the
 * instructions page and deploys the test: sample documents are copied while a dynamic compiler is
 * built, then pre-validation code runs. Grading, saving and timeout all go through
 * GradeAllQuestions, which saves the project file, scores each question with its compiled script,
 * closes Office and clears the compiler. A RootWindow then opens on the feedback, save or results
 * page, and this window closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Common.WpfAppBar;
using RALBETO.Client.Common.WpfAppBar.Interop;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Entities.WebApiResponse;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Resources;
using System.Threading.Tasks;
using System.Text;
using System.Xml.Linq;
using log4net;
using MahApps.Metro;
using RALBETO.Client.Common;
using RALBETO.Client.Models.Interfaces;
using RALBETO.VC.Engine;
using RALBETO.VC.Engine.Dynamic.Code;
using RALBETO.VC.Engine.Dynamic.Code.Extentions;

namespace RALBETO.Client.ObviVan.Presentation.ProjectBox
{
    /// <summary>
    /// Interaction logic for ProjectTestRunner.xaml
    /// </summary>
    public partial class
       ProjectTestRunner : WindowBase
    {
        private readonly ILog _logger;
        /// <summary>
        /// Edge the window is currently registered on as an appbar. ToggleDockLayout compares a
        /// request against it, so asking again for the edge already in use does nothing. It starts
        /// as None, so the first Top or Bottom request always docks.
        /// </summary>
        private ABEdge _currentEdge = ABEdge.None;

        /// <summary>
        /// Matches DoResize, so the resize can be queued through Dispatcher.BeginInvoke with the
        /// window and target rectangle as arguments.
        /// </summary>
        private delegate void ResizeDelegate(Window window, Rect rect);

        /// <summary>
        /// Builds the window as a strip a quarter of the work area high, pinned to the left edge
        /// and sitting on the bottom of the work area. For example, a work area 1040 high gives
        /// Height 260 and Top 780. The checkbox state starts as an empty string, not null, so
        /// GetSavedValues returns "" before any file is loaded.
        /// </summary>
        public ProjectTestRunner()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(QuestionTestRunner));
            _logger.LogI("PTR:CTOR - ProjectTestRunner Entered.");
            _checkboxesChecked = String.Empty;
            InitializeComponent();
            Height = SystemParameters.WorkArea.Height/4;
            Left = 0;
            Top = SystemParameters.WorkArea.Height - Height;
            // The stored setting is cast straight to the WPF enum, so it must hold a valid
            // FlowDirection value.
            FlowDirection = (FlowDirection) ClientSettings.Instance.FlowDirection;
        }

        /// <summary>
        /// Read by ToggleDockLayout. When false, docking to an edge first resizes the window and
        /// strips its chrome. When true, the None case unregisters the appbar even if _currentEdge
        /// is already None.
        /// </summary>
        public bool Docked { get; set; }

        /// <summary>
        /// When no repository has been assigned, the getter builds a new one from the factory on
        /// every read and never stores it. Each call, such as the one in
        /// CopyAllSampleDocumentsAsync, then works on its own instance.
        /// </summary>
        public IRalbetoRepository RalbetoContext
        {
            get { return _ralbetoContext ?? RepositoryFactory.Instance.CreateRalbetoRepository(CommObject.UserProxyDataHandler.Proxy); }
            set { _ralbetoContext = value; }
        }

        /// <summary>
        /// Runs when the test time runs out. StopCountDown stores the final times before anything
        /// else happens, and the controls are locked and turned red so the user cannot grade or
        /// reset a second time. The modal message blocks until it is dismissed, and only then does
        /// grading start. A grading failure is reported, but navigation to the save page still
        /// runs, with a remote sync.
        /// </summary>
        private async void CountDownTimerControl_OnCountDownComplete(object sender, EventArgs e)
        {
            StopCountDown();
            GradeCmd.IsEnabled = false;
            RestoreWindowsCmd.IsEnabled = false;
            ResetCmd.IsEnabled = false;
            CountDownTimerControl.Background = Brushes.Red;
            CountDownTimerControl.Foreground = Brushes.White;
            DialogFactory.CreateMessageDialog(GlobalRsrc.txtMaxTime).ShowDialog();

            try
            {
                await GradeProjectAsync();
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:9999-0  ->" + GlobalRsrc.ProjectTestRunner_GradeCmd_Error);
                DialogFactory.CreateErrorDialog(GlobalRsrc.ProjectTestRunner_GradeCmd_Error, ex, "PTR:9999-0").Show();
            }

            try
            {
                NavigateToSaveCompleteOrResults(ESyncAction.SaveRemote);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0009-0  A fatal error occurred while attempting to navigate to the Save Test page.");
                DialogFactory.CreateErrorDialog("A fatal error occurred while attempting to navigate to the Save Test page.", ex, "PTR:0099-0").Show();
            }
            EnableButtons();
        }

        /// <summary>
        /// Once fewer than 60 seconds remain on the control, for example at 59.4 seconds, every
        /// tick sets the alert colours again.
        /// </summary>
        private void CountDownTimerControl_OnCountDownTick(object sender, EventArgs e)
        {
            if (CountDownTimerControl.TimeSpan.TotalSeconds < 60)
            {
                AlertCountDown();
            }
        }

        /// <summary>
        /// The event is marked handled even when docking fails, so the click does not travel on to
        /// parent elements.
        /// </summary>
        private void DockBottom_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleDockLayout(ABEdge.Bottom);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0097-0 " + GlobalRsrc.DockToEdge_Error);
                DialogFactory.CreateErrorDialog(GlobalRsrc.DockToEdge_Error, ex, "PTR:0097-0").Show();
            }
            e.Handled = true;
        }

        private void DockTop_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleDockLayout(ABEdge.Top);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0095-0 " + GlobalRsrc.DockToEdge_Error);
                DialogFactory.CreateErrorDialog(GlobalRsrc.DockToEdge_Error, ex, "PTR:0095-0").Show();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens the dock button's context menu, which offers Top, Bottom and undock, on an
        /// ordinary mouse press rather than only on a right click. UpdateLayout lays the menu out
        /// at once so it shows in its right place.
        /// </summary>
        private void DockWindowCmd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DockWindowCmd == null)
                return;
            DockWindowCmd.ContextMenu.Visibility = Visibility.Visible;
            DockWindowCmd.ContextMenu.IsOpen = true;
            DockWindowCmd.ContextMenu.UpdateLayout();
        }

        /// <summary>
        /// Asks the user to confirm. Closing the dialog (null) or answering no (false) leaves the
        /// test running. StopCountDown stores the current times and SetCountDown reloads the
        /// display from them before grading. Training tests then go to the feedback page; all other
        /// modes go to the save page, which syncs remotely.
        /// </summary>
        private async void GradeCmd_Click(object sender, RoutedEventArgs e)
        {
            var msgBuilder = new StringBuilder(GlobalRsrc.PromptFinishPracticeTest);
            msgBuilder.AppendLine(GlobalRsrc.txtClickFinish);
            msgBuilder.AppendLine(GlobalRsrc.txtClickNo);

           var dlg = DialogFactory.CreateMessageDialog(msgBuilder);

            bool? result = dlg.ShowDialog();
            if ((result == null) || (result == false)) return;

            StopCountDown();
            SetCountDown();
            try
            {
                await GradeProjectAsync();
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0093-0  ->" + GlobalRsrc.ProjectTestRunner_GradeCmd_Error, ex);
                DialogFactory.CreateErrorDialog(GlobalRsrc.ProjectTestRunner_GradeCmd_Error, ex, "PTR:0093-0").ShowDialog();
            }

            try
            {
                if (UserTest.Mode == ETestMode.Training)
                {
                    NavigateToProjectFeedback();
                }
                else
                {
                    NavigateToSaveCompleteOrResults(ESyncAction.SaveRemote);
                }
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0093-1  Fatal error prevent us from navigating forward to the Feedback page if Training or the CompleteTest page if testing.", ex);
                DialogFactory.CreateErrorDialog("A Fatal error is preventing us from navigating forward to the Feedback page if Training or the CompleteTest page if testing.", ex, "PTR:0093-1").ShowDialog();
            }
        }

        /// <summary>
        /// The theme and instructions are set up first, and both read UserTest. Saved checkbox
        /// state is kept in a file named after the user and the user test, for example user 12 and
        /// user test 345 give "12_345.csv". An empty path is passed when that file does not exist,
        /// so the state stays empty.
        /// </summary>
        private async void ProjectTestRunnerWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            DetermineTheme();
            LoadProjectInstructions();
            var tempFileName = string.Format("{0}_{1}.csv", UserSigned.Id, UserTest.UserTestId);
            var savedCheckBoxes = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, tempFileName);

            LoadCheckBoxesContent(File.Exists(savedCheckBoxes) ? savedCheckBoxes : "");

            // In the validation tool, Save is hidden and Restore moves into the column Save used,
            // so no gap is left in the button row.
            if (ClientSettings.Instance.IsValidationTool)
            {
                SaveCmd.SetValue(Grid.ColumnProperty, 4);
                RestoreWindowsCmd.SetValue(Grid.ColumnProperty, 6);
                SaveCmd.IsEnabled = false;
                SaveCmd.Visibility = Visibility.Collapsed;
            }

            // Training counts elapsed time upward from zero, so a missing elapsed time is set to
            // 0:00:00 first. Other modes count down from the remaining time.
            if (UserTest.Mode == ETestMode.Training)
            {
                if (UserTest.ElapsedTime == null)
                {
                    UserTest.ElapsedTime = new TestTime(0, 0, 0);
                }
                CountDownTimerControl.IsCountDown = false;
            }
            else
            {
                CountDownTimerControl.IsCountDown = true;
            }

            try
            {
                // Deploying builds the compiler and opens Office. If it fails, the buttons are
                // enabled anyway so the user can still reset or save.
                await DeployTest();
            }
            catch (Exception ex)
            {
                EnableButtons();
                _logger.LogE("PTR:0089-0  ->" + GlobalRsrc.ProjectTestRunner_DeployTest_Error);
                DialogFactory.CreateErrorDialog(GlobalRsrc.ProjectTestRunner_DeployTest_Error, ex, "PTR:0089-0").ShowDialog();
            }

            try
            {
                // Re-applies the edge remembered from the last docking. ToggleDockLayout stores
                // that edge whenever it docks.
                ToggleDockLayout(ClientSettings.Instance.LastDockPosition);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0089-1 ->" + GlobalRsrc.DockToEdge_Error);
                DialogFactory.CreateErrorDialog(GlobalRsrc.DockToEdge_Error, ex, "PTR:0089-1").Show();
            }
        }

        /// <summary>
        /// Reset needs confirmation. The buttons stay disabled until the DeployTest run inside
        /// ResetProject enables them again. ResetProject is async void, so this handler returns
        /// before the reset is finished.
        /// </summary>
        private void ResetCmd_Click(object sender, RoutedEventArgs e)
        {
            var dlg = DialogFactory.CreateMessageDialog(GlobalRsrc.QContainer_btnReset_Click_AreYouSureDialog);
            bool? result = dlg.ShowDialog();
            if ((result == null) || (result == false)) return;
            DisableButtons();
            StopCountDown();
            ResetProject();
        }

        /// <summary>
        /// Docks again at the last used edge. The None case of ToggleDockLayout never changes
        /// LastDockPosition, so after an undock this returns the window to the edge it left.
        /// </summary>
        private void RestoreWindowsCmd_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleDockLayout(ClientSettings.Instance.LastDockPosition);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0090" + GlobalRsrc.DockToEdge_Error);
                DialogFactory.CreateErrorDialog(GlobalRsrc.DockToEdge_Error, ex, "PTR:0090-0").Show();
            }
        }

        /// <summary>
        /// Outside the validation tool the user must confirm, and the timer is stopped and its
        /// times stored before grading. In the validation tool grading starts at once and the timer
        /// keeps running.
        /// </summary>
        private async void SaveCmd_Click(object sender, RoutedEventArgs e)
        {
            if (ClientSettings.Instance.IsValidationTool == false)
            {
                var dlg = DialogFactory.CreateMessageDialog(GlobalRsrc.txtSaveMsgString);
                bool? result = dlg.ShowDialog();
                if ((result == null) || (result == false)) return;
                StopCountDown();
                SetCountDown();
                DisableButtons();
            }

            try
            {
                await GradeProjectAsync();
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0091-0 ->" + GlobalRsrc.ProjectTestRunner_GradeCmd_Error, ex);
                DialogFactory.CreateErrorDialog(GlobalRsrc.ProjectTestRunner_GradeCmd_Error, ex, "PTR:0091-0").Show();
            }

            try
            {
                // Uses the same "{userId}_{userTestId}.csv" name that the load handler reads, so
                // the state can be restored when the test is opened again. A failure here is only
                // logged.
                var tempFileName = string.Format("{0}_{1}.csv", UserSigned.Id, UserTest.UserTestId);
                var savedCheckBoxes = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, tempFileName);
                SaveCheckboxes(savedCheckBoxes);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0091-1 ->Persist checkbox's state failure", ex);
            }
            // The graded work goes on to the save page even when the checkbox state could not be
            // kept.
            NavigateToSaveCompleteOrResults(ESyncAction.SaveLocal);
        }

        /// <summary>
        /// Undocks, then queues a resize that centres the window on the primary screen at half its
        /// size. A 1920x1080 screen gives a 960x540 window at Left 480, Top 270.
        /// </summary>
        private void UnDock_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleDockLayout(ABEdge.None);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0088-0 ->" + GlobalRsrc.DockToEdge_Error);
                DialogFactory.CreateErrorDialog(GlobalRsrc.DockToEdge_Error, ex, "PTR:0088-0").Show();
            }

            var primaryMonitorW = SystemParameters.PrimaryScreenWidth;
            var primaryMonitorH = SystemParameters.PrimaryScreenHeight;

            var winNewWidth = primaryMonitorW/2;
            var winNewHeight = primaryMonitorH/2;
            var newTop = winNewHeight - winNewHeight/2;
            var newLeft = winNewWidth - winNewWidth/2;
            var newRect = new Rect(new Point(newLeft, newTop), new Size(winNewWidth, winNewHeight));

            // Queued at ApplicationIdle priority, so it runs after the work the undock has already
            // queued, including layout, and the new size is applied last.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ResizeDelegate(DoResize), this,
                                   new object[] {newRect});
        }

        #region public methods

        /// <summary>
        /// Public entry point for grading, awaited by the Grade, Save and timeout handlers.
        /// </summary>
        public async Task GradeProjectAsync()
        {
            await GradeAllQuestions();
        }

#pragma warning disable
        /// <summary>
        /// Public way to restart the timer from the times stored on UserTest.
        /// </summary>
        public void ResumeTimer()
        {
            OnResumeTimer();
        }
#pragma warning restore
        #endregion

        #region private methods

        /// <summary>
        /// Maps the current question's Office app to its process name. Only the 2007 apps are
        /// listed; Word2003, Excel2003 and any other value give an empty string.
        /// </summary>
        protected string GetCurrentAppProcess()
        {
            switch (UserTest.GetCurrentQuestion().OfficeApp)
            {
                case EOfficeApp.Word2007:
                    return "winword";
                case EOfficeApp.Excel2007:
                    return "EXCEL";
                case EOfficeApp.PowerPoint2007:
                    return "POWERPNT";
                case EOfficeApp.Access2007:
                    return "MSACCESS";
                case EOfficeApp.Outlook2007:
                    return "OUTLOOK";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Static, so it only changes the window passed in. It sets the size before the position.
        /// </summary>
        private static void DoResize(Window appbarWindow, Rect rect)
        {
            appbarWindow.Width = rect.Width;
            appbarWindow.Height = rect.Height;
            appbarWindow.Top = rect.Top;
            appbarWindow.Left = rect.Left;
        }

        private void AlertCountDown()
        {
            CountDownTimerControl.Background = Brushes.Red;
            CountDownTimerControl.Foreground = Brushes.White;
        }

        /// <summary>
        /// Copies the distinct sample documents for this test, in the current language, into the
        /// user's sample documents folder. It returns true when there is nothing to copy or when
        /// the copy succeeds, and false otherwise.
        /// </summary>
        private async Task<bool> CopyAllSampleDocumentsAsync()
        {
            var templates = new List<string>();
            var rootDefault = ClientPaths.Instance.GetSampleDocsLanguagePathBuild(ClientSettings.Instance.CurrentLanguagePrefix);
            long testId = 0;
            try
            {
                // The test id comes from Test when Test is set and its id is positive. Otherwise
                // it falls back to the id attribute of the guide XML on UserTest.
                if (Test != null)
                {
                    testId = Test.Id;
                }
                if (testId <= 0)
                {
                    testId = UserTest.PracticeTestTestGuide.Attribute(XName.Get("id")).GetValue<long>();
                }
            }
            catch (Exception ex)
            {
                _logger.LogE(
                    "PTR:0006-0 ->Unable to find the Practice Test Id. Looked in Test object as well the id attribute of the PracticeTestGuide member on the UserTest object.", ex);
                DialogFactory.CreateErrorDialog(
                       "A problem exists with the saved test record. The xml record has been coruppted.", ex, "PTR:0006-0").ShowDialog();
                    // The error dialog is shown first, and then this exception leaves the method.
                    // Because the method is async, the exception is stored in the returned task
                    // and comes up where RunProjectTest awaits it. RunProjectTest catches
                    // NullReferenceException for exactly this case.
                    throw new NullReferenceException("Test is null");
            }
            try
            {
                var results = await RalbetoContext.GetSampleDocumentsForTestAsync(testId, ClientSettings.Instance.CurrentLanguagePrefix);
                // Several records can point at the same file, so duplicate paths are removed and
                // each file is copied only once.
                templates = results.Select(res => res.FilePath).Distinct().ToList();
                if (templates.Count == 0)
                {
                    return true;
                }
            }
            catch (AggregateException ex)
            {
                // Flatten turns nested AggregateExceptions into one, so the log and dialog list
                // the inner failures directly. After a failed fetch the list is still empty and
                // the copy below runs with no files.
                _logger.LogE("PTR:0006-1 ->" + GlobalRsrc.QuestionTestRunner_CopySampleDocuments_ErrorGettingQuestionResources, ex.Flatten());
                DialogFactory.CreateErrorDialog(GlobalRsrc.QuestionTestRunner_CopySampleDocuments_ErrorGettingQuestionResources, ex.Flatten(), "PTR:0006-1").ShowDialog();
            }

            catch (Exception ex)
            {
                _logger.LogE("PTR:0006-2 ->" + GlobalRsrc.QuestionTestRunner_CopySampleDocuments_ErrorGettingQuestionResources, ex);
                DialogFactory.CreateErrorDialog(GlobalRsrc.QuestionTestRunner_CopySampleDocuments_ErrorGettingQuestionResources, ex, "PTR:0006-2").ShowDialog();
            }

            try
            {
                if (await FileIoHelper.CopyFilesAsync(rootDefault, templates, ClientPaths.Instance.MySampleDocumentsRoot))
                {
                    return true;
                }
            }
            catch (AggregateException ex)
            {
                _logger.LogE("PTR:0006-3 ->" + GlobalRsrc.QuestionTestRunner_CopySampleDocuments_CopyResourcesError, ex.Flatten());
                DialogFactory.CreateErrorDialog(GlobalRsrc.QuestionTestRunner_CopySampleDocuments_CopyResourcesError, ex.Flatten(), "PTR:0006-3").ShowDialog();
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0006-4 ->" + GlobalRsrc.QuestionTestRunner_CopySampleDocuments_CopyResourcesError, ex);
                DialogFactory.CreateErrorDialog(GlobalRsrc.QuestionTestRunner_CopySampleDocuments_CopyResourcesError, ex, "PTR:0006-4").ShowDialog();
            }

            // Reached when the copy reports failure or throws.
            return false;
        }

        /// <summary>
        /// Rebuilds the guide, compiler and office environment for the current question, then
        /// restarts the timer and enables the buttons (Save only while attempts remain).
        /// </summary>
        private async Task DeployTest()
        {
            // _tempGuide is cleared and then reloaded from UserTest, so a reset starts from the
            // stored guide rather than the one used before. TestGuideHelper receives it by
            // reference, and the result is written back with SetGuide.
            List<CodeTuple> scripts = null;
            _tempGuide = null;

            if (UserTest == null)
            {
                DialogFactory.CreateErrorDialog(GlobalRsrc.txtNoGuide, "PTR:0016-0").ShowDialog();
                return;
            }
            _tempGuide = UserTest.PracticeTestTestGuide;

            _guideHelper = new TestGuideHelper(ref _tempGuide);
            // The question id found by the helper is written into _tempQuestionId through the ref
            // argument.
            _guideHelper.IsProjectNavigable(ref _tempQuestionId);
            UserTest.SetGuide(_tempGuide);

            // One CodeTuple of question id and script is built per question. If Questions is null,
            // scripts stays null and RunProjectTest receives null.
            if (UserTest.Questions != null)
            {
                // Compile the scripts into a form useable by the program
                if (UserTest.Questions != null || UserTest.Questions.Count > 0)
                    scripts = UserTest.Questions.Select(item => new CodeTuple(item.Id, item.Script)).ToList();
            }

            _guideHelper.SetAction(EQuestionAction.NavigateTo, true, null);

            // Get the right question
            IQuestion question = UserTest.GetCurrentQuestion();

            try
            {
                // The settings for the test environment all come from the current question: Office
                // app, version, sample documents and the word lists in five colours.
                await RunProjectTest(ClientSettings.Instance.CurrentLanguagePrefix, question.OfficeApp,
                                     question.Version, question.SampleDocs, question.SampleDocsFolder, scripts,
                                     question.OrangeWords, question.BlueWords, question.RedWords, question.GreenWords,
                                     question.PurpleWords, question.Id);
            }
            catch (Exception)
            {
                _logger.LogE("Exception while attempting to run the project test.");
                DialogFactory.CreateErrorDialog("Exception while attempting to run the project test.", "PTR:0016-1").Show();
            }
            // The user test id is padded to six digits, so 42 shows as "ID: 000042".
            UserTestIdLabel.Content = string.Format("{0}: {1:000000}", "ID", UserTest.UserTestId);
            TestNameText.Text = UserTest.Name;
            // The timer restarts from the stored times after every deploy, including the one a
            // reset runs.
            OnResumeTimer();
            EnableButtons();
            // Saving stays possible only while attempts remain; the validation tool ignores the
            // attempt count. This check must come after EnableButtons, which turns Save on
            // unconditionally.
            if (ClientSettings.Instance.IsValidationTool == false
                && UserTest != null && UserTest.ValidateAttempts() == false)
            {
                SaveCmd.IsEnabled = false;
            }
        }

        /// <summary>
        /// Picks the accent named after the question's Office app, with Word and Excel 2003 sharing
        /// the 2007 accents. The base theme is looked up by the name stored in the settings. Apps
        /// not listed keep the style DetectAppStyle found.
        /// </summary>
        private void DetermineTheme()
        {
            ThemeManager.DetectAppStyle(this);
            var theme = ThemeManager.AppThemes.FirstOrDefault(acc => acc.Name == ClientSettings.Instance.CurrentAppThemeName);
            switch (UserTest.GetCurrentQuestion().OfficeApp)
            {
                case EOfficeApp.Word2007:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Word"), theme);
                    break;
                case EOfficeApp.Word2003:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Word"), theme);
                    break;
                case EOfficeApp.Excel2007:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Excel"), theme);
                    break;
                case EOfficeApp.Excel2003:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Excel"), theme);
                    break;
                case EOfficeApp.Access2007:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Access"), theme);
                    break;
                case EOfficeApp.PowerPoint2007:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "PowerPoint"), theme);
                    break;
                case EOfficeApp.Outlook2007:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Outlook"), theme);
                    break;
            }
        }

        /// <summary>
        /// The four command buttons are always switched together, so grading, saving, resetting and
        /// docking are locked or unlocked as one group.
        /// </summary>
        private void DisableButtons()
        {
            RestoreWindowsCmd.IsEnabled = false;
            SaveCmd.IsEnabled = false;
            ResetCmd.IsEnabled = false;
            GradeCmd.IsEnabled = false;
        }

        private void EnableButtons()
        {
            RestoreWindowsCmd.IsEnabled = true;
            SaveCmd.IsEnabled = true;
            ResetCmd.IsEnabled = true;
            GradeCmd.IsEnabled = true;
        }

        /// <summary>
        /// When both a .docx and a .dotx exist for this user test, the one created earlier is
        /// deleted. FindProjectFile prefers .docx, so this makes sure the newer file is the one
        /// found. If the creation times are equal, the .docx is deleted. The validation tool uses 0
        /// in place of the user id, as in "0_345".
        /// </summary>
        private void EnsureLatestProjectFileVersion()
        {
            // Get the file path
            var tempFileName = ClientSettings.Instance.IsValidationTool
                                   ? string.Format("{0}_{1}", 0, UserTest.UserTestId)
                                   : string.Format("{0}_{1}", UserSigned.Id, UserTest.UserTestId);
            var tempFilePath = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, tempFileName);
            var tempDocumentFilePath = string.Format("{0}.{1}", tempFilePath, "docx");
            var tempTemplateFilePath = string.Format("{0}.{1}", tempFilePath, "dotx");

            if (File.Exists(tempDocumentFilePath) && File.Exists(tempTemplateFilePath))
            {
                var tempDocPath = new FileInfo(tempDocumentFilePath);
                var tempDotPath = new FileInfo(tempTemplateFilePath);
                File.Delete(tempDocPath.CreationTimeUtc.Ticks > tempDotPath.CreationTimeUtc.Ticks
                                ? tempTemplateFilePath
                                : tempDocumentFilePath);
            }
        }

        /// <summary>
        /// Builds the saved project path for the app and returns it only if the file exists;
        /// otherwise it returns an empty string. Word tries .docx first and then .dotx. Apps not
        /// listed leave the path empty, File.Exists("") is false, and an empty string is returned.
        /// </summary>
        private string FindProjectFile(EOfficeApp officeApp)
        {
            var tempFileName = ClientSettings.Instance.IsValidationTool
                                   ? string.Format("{0}_{1}", 0, UserTest.UserTestId)
                                   : string.Format("{0}_{1}", UserSigned.Id, UserTest.UserTestId);
            var tempFilePath = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, tempFileName);
            var appJoinedPath = string.Empty;

            switch (officeApp)
            {
                case EOfficeApp.Excel2003:
                    appJoinedPath = string.Format("{0}.{1}", tempFilePath, "xlsx");
                    break;
                case EOfficeApp.Excel2007:
                    appJoinedPath = string.Format("{0}.{1}", tempFilePath, "xlsx");
                    break;
                case EOfficeApp.Word2007:
                    appJoinedPath = string.Format("{0}.{1}", tempFilePath, "docx");
                    if (!File.Exists(appJoinedPath))
                    {
                        appJoinedPath = string.Format("{0}.{1}", tempFilePath, "dotx");
                    }
                    break;
                case EOfficeApp.Word2003:
                    appJoinedPath = string.Format("{0}.{1}", tempFilePath, "docx");
                    if (!File.Exists(appJoinedPath))
                    {
                        appJoinedPath = string.Format("{0}.{1}", tempFilePath, "dotx");
                    }
                    break;
                case EOfficeApp.PowerPoint2007:
                    appJoinedPath = string.Format("{0}.{1}", tempFilePath, "pptx");
                    break;
                case EOfficeApp.Access2007:
                    appJoinedPath = string.Format("{0}.{1}", tempFilePath, "accdb");
                    break;
            }

            return !File.Exists(appJoinedPath) ? String.Empty : appJoinedPath;
        }

        /// <summary>
        /// Returns the .accdb path in the saved projects folder and creates the folder if it is
        /// missing. A failure to create the folder is only logged, and the path is returned anyway.
        /// </summary>
        private string GetAccessSaveAsPath()
        {
            // Get the file path
            var tempFileName = ClientSettings.Instance.IsValidationTool
                                   ? string.Format("{0}_{1}.accdb", 0, UserTest.UserTestId)
                                   : string.Format("{0}_{1}.accdb", UserSigned.Id, UserTest.UserTestId);
            var tempFilePath = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, tempFileName);

            if (Directory.Exists(ClientPaths.Instance.MySavedProjectsRoot))
                return tempFilePath;
            try
            {
                Directory.CreateDirectory(ClientPaths.Instance.MySavedProjectsRoot);
            }
            catch (Exception ex)
            {
                _logger.LogE("Failed to create users saved project directory at: " + ClientPaths.Instance.MySavedProjectsRoot, ex);
            }

            return tempFilePath;
        }

        /// <summary>
        /// Does nothing when there is no compiler. The method clears the compiler at the end, so a
        /// second grading after a completed one does nothing.
        /// </summary>
        private async Task GradeAllQuestions()
        {
            if (UserTest.CodeCompiler == null)
                return;
            _tempGuide = null;
            _tempGuide = UserTest.PracticeTestTestGuide;
            _guideHelper = new TestGuideHelper(ref _tempGuide);
            var filename = ClientSettings.Instance.IsValidationTool
                               ? string.Format("{0}_{1}", 0, UserTest.UserTestId)
                               : string.Format("{0}_{1}", UserSigned.Id, UserTest.UserTestId);

            // Close all childed office app dialogs
            try
            {
                // Open Office dialogs are closed first, before the save and the grading scripts
                // run against the open app.
                await UserTest.CodeCompiler.CallDynamicCloseDialogsMethodAsync();
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0021-0  Failed attempt to close office dialogs. Office Interop failure.", ex);
                DialogFactory.CreateErrorDialog("Failed attempt to close office dialogs. Office Interop failure.", ex, "PTR:0021-0").Show();
            }

            // Save as file
            if (UserTest.CodeCompiler.Application != EOfficeApp.Access2007)
            {
                try
                {
                    await FileIoHelper.EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.MySavedProjectsRoot);

                    var completeFileSavePath = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, filename);
                    var errors = await UserTest.CodeCompiler.SaveAsCodeCompiler(completeFileSavePath);
                    if (!errors.IsBlank())
                    {
                        DialogFactory.CreateErrorDialog(GlobalRsrc.QContainer_SaveProjectFileError, errors, "PTR:0021-1").ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogE("PTR:0021-1  Failed attempt to save the project file.", ex);
                    DialogFactory.CreateErrorDialog("Failed attempt to save the project file.", ex, "PTR:0021-1").Show();
                }
            }

            var app = UserTest.CodeCompiler.Application;

            // Each question is scored by the compiled method that belongs to its id. Questions
            // with no compiled script are skipped and keep their earlier PointsList and Correct
            // values.
            foreach (var item in UserTest.Questions)
            {
                var qid = item.Id;
                var script = UserTest.CodeCompiler.ScriptTuples.FirstOrDefault(e => e.Id == item.Id);

                if (script == null)
                    continue;

                var points = GradeSingleQuestion(script.MethodName);

                // The script result is expected to be an array whose elements are bools. A null
                // result casts to null, and each element is unboxed as a bool below.
                var results = (object[])points;

                item.PointsList = new List<bool>();

                // A failed script gives no results; the question then scores no points.
                foreach (var t in results ?? new object[0])
                {
                    item.PointsList.Add((bool)t);
                }

                // A question is correct only when it has at least one point and every point
                // passed. [true, true] is correct; [true, false] and an empty list are not.
                item.Correct = item.PointsList.Count > 0 && item.PointsList.All(p => p);

                // The guide helper gets the raw script result, which is null when the script
                // failed.
                _guideHelper.ScoreQuestion(qid, points);
                UserTest.UpdateQuestion(qid);
            }

            var dbPath = "";

            if (app == EOfficeApp.Access2007)
            {
                try
                {
                    // Get the database save name.
                    dbPath = await UserTest.CodeCompiler.CallDynamicGetUserDbSavePathMethodAsync() as string;
                }
                catch (Exception ex)
                {
                    _logger.LogE("PTR:0021-2  Failed attempt at COM call to get the access database save path.", ex);
                    DialogFactory.CreateErrorDialog("Failed attempt at COM call to get the access database save path", ex, "PTR:0021-2").Show();
                }
            }

            try
            {
                await UserTest.CodeCompiler.CallDynamicCloseAppMethodAsync();
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0021-3  Failed attempt at COM call to OfficeApplication.Quit().", ex);
                DialogFactory.CreateErrorDialog("Failed attempt  Failed attempt at COM call to OfficeApplication.Quit().", ex, "PTR:0021-3").Show();
            }

            // PowerPoint needs a second close call after the regular one.
            if (app == EOfficeApp.PowerPoint2007)
            {
                try
                {
                    await UserTest.CodeCompiler.CallDynamicFinalCloseAppMethodAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogE("PTR:0021-4  Failed attempt at COM call to final OfficeApplication.Quit().", ex);
                    DialogFactory.CreateErrorDialog("Failed attempt  Failed attempt at COM call to fianl OfficeApplication.Quit().", ex, "PTR:0021-4").Show();
                }
            }

            // Copies the Access database from the working template folder into the saved projects
            // folder (isCopyBack false).
            if (app == EOfficeApp.Access2007)
            {
                await SaveAccessDb(false, dbPath);
            }

            // The Word file has just been saved, so older duplicates of .docx and .dotx are
            // cleaned up now.
            if (app == EOfficeApp.Word2003 || app == EOfficeApp.Word2007)
            {
                EnsureLatestProjectFileVersion();
            }

            try
            {
                // A failure to kill the process is only logged; the user is not shown a dialog.
                await MsOfficeHelper.Instance.KillProcessAsync(app);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0021-5 Error while attempting to kill office process", ex);
            }

            UserTest.SetCompiler(null);
        }

        /// <summary>
        /// Runs one compiled validation method. Its result is returned only when it is non-null and
        /// no errors were reported. In every other case a modal script error dialog is shown and
        /// null is returned. If the call throws, the exception dialog appears first and the script
        /// error dialog follows.
        /// </summary>
        private object GradeSingleQuestion(string methodName)
        {
            var errorsOut = new StringBuilder();
            try
            {
                var results = UserTest.CodeCompiler.ProjectValidationCodeCompiler(ref errorsOut, methodName);

                if ((results != null) && errorsOut.IsBlank())
                {
                    return results;
                }
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0022-0  An error while executing the post-validation code.", ex);
                DialogFactory.CreateErrorDialog("An error while executing the post-validation code.", ex, "PTR:0022-0").Show();
            }

            DialogFactory.CreateErrorDialog("There was an error with the Question Script. Please see the details below.", errorsOut, "PTR:0020-1").ShowDialog();
            return null;
        }

        private void LoadProjectInstructions()
        {
            // The instructions are asked for by Test's id when Test is set, otherwise by
            // UserTest's id.
            var testIdToQuery = Test == null ? UserTest.Id : Test.Id;
            // The validation tool uses its own instruction pages with the language prefix and
            // gives the page no scripting object. V2 projects take the separate V2 page.
            if (ClientSettings.Instance.IsValidationTool)
            {
                var selectedLanguage = ClientSettings.Instance.CurrentLanguagePrefix;
                // V2 projects have their own instructions page
                if(UserTest.TestRunType == ETestRunType.VToolProjectV2)
                {
                    Browser.Source = new Uri(string.Format(ClientUri.Instance.UriProjectInstructionsV2VTool, testIdToQuery, selectedLanguage));
                    return;
                }

                Browser.Source = new Uri(string.Format(ClientUri.Instance.UriProjectInstructionsVTool, testIdToQuery, selectedLanguage));
                return;
            }

           
            // Through ObjectForScripting, the page's script can reach the ScriptingHelper built
            // over this window via window.external. The regular pages pass the Language setting
            // instead of the language prefix.
            Browser.ObjectForScripting = new ScriptingHelper(this);
            Browser.Visibility = Visibility.Visible;
            var useUriProjectInstructionsV2 = string.Format(ClientUri.Instance.UriProjectInstructionsV2, testIdToQuery, ClientSettings.Instance.Language);

            Browser.Source = UserTest.TestRunType != ETestRunType.VToolProjectV2
                                 ? new Uri(string.Format(ClientUri.Instance.UriProjectInstructions, testIdToQuery, ClientSettings.Instance.Language))
                                 : new Uri(useUriProjectInstructionsV2);
        }

        /// <summary>
        /// Opens a new RootWindow with the same user, test and connection, and shows the feedback
        /// page in it. The validation tool also passes on the selected data. This window then
        /// releases its appbar space and closes.
        /// </summary>
        private void NavigateToProjectFeedback()
        {
            var feedback = new ProjectFeedback();
            var root = new RootWindow(){
                UserSigned = UserSigned,
                Test = Test,
                UserTest = UserTest,
                CommObject = CommObject,
            };
            if (ClientSettings.Instance.IsValidationTool)
            {
                root.SelectedData = SelectedData;
            }
            root.Show();
            root.RootFrame.Navigate(feedback);
            try
            {
                ToggleDockLayout(ABEdge.None);
            }
            catch (Exception ex)
            {
                // Shell32.dll issue with Windows 10.
                _logger.LogE("PTR:0010-0 Microsoft Windows failed to properly dock the ObviVan appbar. Microsoft Windows 10 has known issues with the SHAppBarMessage() in Shell32.dll");
                DialogFactory.CreateErrorDialog(GlobalRsrc.ProjectTestRunner_DeployTest_Error, ex, "PTR:0096-0").Show();
            }
            Close();
        }
        /// <summary>
        /// Like NavigateToProjectFeedback, but the validation tool goes to the results page. All
        /// other cases go to the save page, with the given sync action: SaveRemote after grading or
        /// timeout, SaveLocal after Save.
        /// </summary>
        private void NavigateToSaveCompleteOrResults(ESyncAction saveAction = ESyncAction.SaveRemote)
        {
            var root = new RootWindow
            {
                UserSigned = UserSigned,
                Test = Test,
                UserTest = UserTest,
                CommObject = CommObject,
            };

            if (ClientSettings.Instance.IsValidationTool)
            {
                root.SelectedData = SelectedData;
            }
            root.Show();
            if (ClientSettings.Instance.IsValidationTool)
            {
                root.RootFrame.Navigate(new Results());
            }
            else
            {
                var saveComplete = new SaveComplete()
                {
                    SyncAction = saveAction
                };
                root.RootFrame.Navigate(saveComplete);
            }

            try
            {
                // The appbar is unregistered before Close, so the screen space reserved for it is
                // given back even if the undock fails.
                ToggleDockLayout(ABEdge.None);
            }
            catch (Exception ex)
            {
                // Shell32.dll issue with Windows 10.
                _logger.LogE("PTR:0017-0 Microsoft Windows failed to properly dock the ObviVan appbar. Microsoft Windows 10 has known issues with the SHAppBarMessage() in Shell32.dll");
                DialogFactory.CreateErrorDialog(GlobalRsrc.ProjectTestRunner_DeployTest_Error, ex, "PTR:0096-0").Show();
            }
            Close();
        }

        /// <summary>
        /// Reloads the instructions and tears down the open Office session, then deploys the test
        /// again from the stored guide. Passing false skips the Office steps, for when no app is
        /// open.
        /// </summary>
        private async void ResetProject(bool officeAppOpen = true)
        {
            LoadProjectInstructions();
            if (officeAppOpen)
            {
                try
                {
                    await UserTest.CodeCompiler.CallDynamicCloseDialogsMethodAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogE("PTR:0022-0  Failed attempt to close office dialogs. Office Interop failure.", ex);
                    DialogFactory.CreateErrorDialog("Failed attempt to close office dialogs. Office Interop failure.", ex, "PTR:0022-0").ShowDialog();
                }
            }
            // The app is read from the current question rather than from the compiler, because a
            // new compiler is built in DeployTest.
            var app =  UserTest.GetCurrentQuestion().OfficeApp;
            if (officeAppOpen)
            {
                // The PowerPoint app must be minimized - if we call close, it will fail.
                if (app != EOfficeApp.PowerPoint2007)
                {
                    try
                    {
                        await UserTest.CodeCompiler.CallDynamicCloseAppMethodAsync();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogE("PTR:0022-1  Failed attempt to close office. Office Interop failure.", ex);
                        DialogFactory.CreateErrorDialog("Failed attempt to close office. Office Interop failure.", ex, "PTR:0022-1").ShowDialog();
                    }
                    // After the close call, any process of the app that is still running is killed
                    // by name, so the new deploy starts a fresh instance.
                    var appName = MsOfficeHelper.Instance.GetCurrentAppProcessName(UserTest.GetCurrentQuestion().OfficeApp);
                    MsOfficeHelper.Instance.KillProcess(appName);
                }
                else
                {
                    // The PowerPoint app must be minimized - if we call close, it will fail.
                    try
                    {
                        await UserTest.CodeCompiler.CallDynamicMinimizeAppMethodAsync();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogE("PTR:0022-2  Failed attempt to minimize office. Office Interop failure.", ex);
                        DialogFactory.CreateErrorDialog("Failed attempt to minimize office. Office Interop failure.", ex, "PTR:0022-2").ShowDialog();
                    }
                }

            }

            try
            {
                await DeployTest();
            }
            catch (Exception ex)
            {
                EnableButtons();
                _logger.LogE("PTR:0022-3  Failed attempt to deploy the practice test.", ex);
                DialogFactory.CreateErrorDialog(GlobalRsrc.ProjectTestRunner_DeployTest_Error, ex, "PTR:0022-3").ShowDialog();
            }

            try
            {
                // Re-applies the remembered edge. If the window is still docked there,
                // ToggleDockLayout leaves it as it is.
                ToggleDockLayout(ClientSettings.Instance.LastDockPosition);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0022-4 Microsoft Windows failed to properly dock the ObviVan appbar. Microsoft Windows 10 has known issues with the SHAppBarMessage() in Shell32.dll", ex);
                DialogFactory.CreateErrorDialog(GlobalRsrc.ProjectTestRunner_DeployTest_Error, ex, "PTR:0022-4").ShowDialog();
            }
        }

        /// <summary>
        /// Loads the stored times into the control before starting it, so the timer resumes where
        /// StopCountDown left it.
        /// </summary>
        private void OnResumeTimer()
        {
            SetCountDown();
            StartCountDown();
        }

        /// <summary>
        /// Builds and installs a new compiler for the test environment, then runs the question's
        /// pre-validation code. Copying the sample documents is started first, so it runs while the
        /// project assembly and compiler are being built.
        /// </summary>
        private async Task<bool> RunProjectTest(string lang, EOfficeApp officeApp, int version, List<string> sampleDocsFiles, string sampleDocsFolder, List<CodeTuple> scripts, List<string> orangeWords, List<string> blueWords, List<string> redWords, List<string> greenWords, List<string> purpleWords, long questionId)
        {
            var copyTask = CopyAllSampleDocumentsAsync();

            var projectAssembly = Factory.Instance.CreateProjectAssembly(lang, officeApp, version, sampleDocsFiles, sampleDocsFolder, scripts, orangeWords, blueWords, redWords, greenWords, purpleWords, null);
            var envDeployBase = ClientPaths.Instance.EnvDeployBase;
            var sampleDocumentsBase = "ObviVanTemplates";
            var sampleDocumentsUpdatable = ClientPaths.Instance.SampleDocumentsUpdatable;
            var sampleDocumentsFolder = UserTest.Folder;

            try
            {
                // The compiler gets the deploy base, the "ObviVanTemplates" folder name, the
                // test's own folder and the updatable sample documents path. A failure here is
                // only logged.
                var compiler = new Compiler(projectAssembly, envDeployBase, sampleDocumentsBase, lang,
                                              sampleDocumentsFolder, sampleDocumentsUpdatable);
                UserTest.SetCompiler(compiler);
            }
            catch (Exception ex)
            {
                _logger.LogE("Failed to set the UserTest compiler to a new instance of a compiler", ex);
            }

            // Selects the compiled method name for the current question's id, or null if no tuple
            // matches.
            var methodName = UserTest.CodeCompiler.ScriptTuples.Where(e => e.Id == questionId).Select(e => e.MethodName).FirstOrDefault();
            var strErrors = new StringBuilder();

            var filePath = string.Empty;
            // A test being resumed reopens its saved project file. For a new test the path stays
            // empty.
            if (IsNewTest == false)
            {
                filePath = FindProjectFile(UserTest.GetCurrentQuestion().OfficeApp);
            }
            var copied = false;
            try
            {
                copied = await copyTask;
            }
            catch (NullReferenceException ex)
            {
                _logger.LogE("PTR:0024-0  An error occured while attempting to copy sample documents", ex);
            }

            // Pre-validation runs only when the sample documents were copied. A false result shows
            // the collected errors to the user with the user test id.
            if (copied)
            {
                try
                {
                    var preValidationResults =  UserTest.CodeCompiler.ProjectPreCodeCompiler(ref strErrors, methodName, filePath);
                    
                    if ((preValidationResults == false))
                    {
                        ShowUserPreValidationCodeError(UserTest.UserTestId, strErrors);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogE("PTR:0024-1  An error occured while executing the pre-validation code.", ex);
                    DialogFactory.CreateErrorDialog("An error occured while executing the pre-validation code.", ex, "PTR:0024-1").Show();
                }
            }

            return false;
        }

        /// <summary>
        /// Starts killing Access, copies the database file while that runs, and then waits for the
        /// kill to finish. With isCopyBack false the working copy is copied into the saved projects
        /// folder; with true the copy goes the other way.
        /// </summary>
        private async Task SaveAccessDb(bool isCopyBack = false, string accessDbSavePath = "")
        {
            Task killTask = null;

            try
            {
                killTask = MsOfficeHelper.Instance.KillProcessAsync(EOfficeApp.Access2007);
            }
            catch (Exception ex)
            {
                _logger.LogE("PTR:0025-0 - Error while attempting to kill office process", ex);
            }

            // A blank save path falls back to "project.accdb" under ObviVanTemplates. Path.Combine
            // returns its last argument unchanged if that argument is a rooted path, so an
            // absolute path from Access is used as it is.
            var savePath = !accessDbSavePath.IsBlank()
                               ? Path.Combine(ClientPaths.Instance.SampleDocumentsUpdatable, "ObviVanTemplates", accessDbSavePath)
                               : Path.Combine(ClientPaths.Instance.SampleDocumentsUpdatable, "ObviVanTemplates", "project.accdb");

            var cachePath = GetAccessSaveAsPath();

            if (isCopyBack)
            {
                FileIoHelper.CopyFile(cachePath, savePath);
            }
            else
            {
                FileIoHelper.CopyFile(savePath, cachePath);
            }
            if (killTask != null)
            {
                await killTask;
            }
        }

        /// <summary>
        /// Loads the stored times into the control. Training sets the countdown value to zero and
        /// keeps only the elapsed time. Other modes use RemainingTime for the countdown value. A
        /// missing ElapsedTime becomes zero; for example, 0 h 12 m 5 s becomes 00:12:05.
        /// </summary>
        private void SetCountDown()
        {
            if (UserTest.Mode == ETestMode.Training)
            {
                CountDownTimerControl.TimeSpan = new TimeSpan(0, 0, 0);
                if (UserTest.ElapsedTime != null)
                {
                    CountDownTimerControl.ElapsedTimeSpan = new TimeSpan(UserTest.ElapsedTime.Hours, UserTest.ElapsedTime.Minutes, UserTest.ElapsedTime.Seconds);
                }
                else
                {
                    CountDownTimerControl.ElapsedTimeSpan = TimeSpan.Zero;
                }
            }
            else
            {

                CountDownTimerControl.TimeSpan = new TimeSpan(UserTest.RemainingTime.Hours, UserTest.RemainingTime.Minutes, UserTest.RemainingTime.Seconds);
                if (UserTest.ElapsedTime != null)
                {
                    CountDownTimerControl.ElapsedTimeSpan = new TimeSpan(UserTest.ElapsedTime.Hours, UserTest.ElapsedTime.Minutes, UserTest.ElapsedTime.Seconds);
                }
                else
                {
                    CountDownTimerControl.ElapsedTimeSpan = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// The message names the user test with its id padded to six digits, for example
        /// "(#000345).", followed by the error details.
        /// </summary>
        private void ShowUserPreValidationCodeError(long id, StringBuilder errors)
        {
            var sb = new StringBuilder();
            sb.AppendLine(String.Format("{0} (#{1:000000}).", GlobalRsrc.txtQuestionSkip, id));
            sb.AppendLine();
            sb.AppendLine(GlobalRsrc.txtDetail + ":");
            sb.AppendLine(errors.ToString());
            DialogFactory.CreateErrorDialog("The projects Pre-Code validation failed.", sb, "PTR:0017-0").ShowDialog();
        }

        /// <summary>
        /// The timer display is made visible only outside training; in training its visibility is
        /// left as it is.
        /// </summary>
        private void StartCountDown()
        {

            if (UserTest.Mode != ETestMode.Training)
                CountDownTimerControl.Visibility = Visibility.Visible;

            CountDownTimerControl.StartTimer();
        }

        /// <summary>
        /// Pauses the control and stores its values on UserTest. Training passes the elapsed time
        /// first and the countdown value second, and the other modes pass them the other way round.
        /// SetCountDown reads them back to match.
        /// </summary>
        private void StopCountDown()
        {
            CountDownTimerControl.PauseTimer();

            if (UserTest.Mode == ETestMode.Training)
            {
                UserTest.UpdateTimes(CountDownTimerControl.ElapsedTimeSpan, CountDownTimerControl.TimeSpan);
            }
            else
            {
                UserTest.UpdateTimes(CountDownTimerControl.TimeSpan, CountDownTimerControl.ElapsedTimeSpan);
            }
        }

        /// <summary>
        /// Top and Bottom act only when the edge changes. An undocked window is first set to Normal
        /// state, a quarter of the work area high and the full screen width, with no title bar or
        /// resize border. The browser takes the star-sized row and the buttons take the auto row on
        /// the side nearest the screen edge, and the dock button is rotated to match. The window is
        /// registered as an appbar, and the edge is stored in _currentEdge and LastDockPosition.
        /// None unregisters the appbar and restores the chrome and the resize grip, but keeps
        /// LastDockPosition. Other edge values do nothing.
        /// </summary>
        private void ToggleDockLayout(ABEdge dock)
        {
            switch (dock)
            {
                case ABEdge.Bottom:
                    if (_currentEdge != ABEdge.Bottom)
                    {
                        if (Docked == false)
                        {
                            if (WindowState != WindowState.Normal)
                                WindowState = WindowState.Normal;
                            Height = SystemParameters.WorkArea.Height/4;
                            Width = SystemParameters.PrimaryScreenWidth;
                            UseNoneWindowStyle = true;
                            ShowTitleBar = false;
                            ResizeMode = ResizeMode.NoResize;
                        }
                        // Bottom turns the dock button to 270 degrees, Top to 90, and the open
                        // dock menu is closed.
                        DockWindowCmd.LayoutTransform = new RotateTransform(270);
                        DockWindowCmd.ContextMenu.IsOpen = false;
                        BrowserGrid.SetValue(Grid.RowProperty, 0);
                        Row0.Height = new GridLength(1, GridUnitType.Star);
                        ButtonGrid.SetValue(Grid.RowProperty, 1);
                        Row1.Height = GridLength.Auto;
                        AppBarFunctions.SetAppBar(this, ABEdge.Bottom);
                        _currentEdge = ABEdge.Bottom;
                        ClientSettings.Instance.LastDockPosition = ABEdge.Bottom;
                    }
                    break;
                case ABEdge.Top:
                    if (_currentEdge != ABEdge.Top)
                    {
                        if (Docked == false)
                        {
                            if (WindowState != WindowState.Normal)
                                WindowState = WindowState.Normal;
                            Height = SystemParameters.WorkArea.Height/4;
                            Width = SystemParameters.PrimaryScreenWidth;
                            UseNoneWindowStyle = true;
                            ShowTitleBar = false;
                            ResizeMode = ResizeMode.NoResize;
                        }
                        DockWindowCmd.LayoutTransform = new RotateTransform(90);
                        DockWindowCmd.ContextMenu.IsOpen = false;
                        BrowserGrid.SetValue(Grid.RowProperty, 1);
                        Row1.Height = new GridLength(1, GridUnitType.Star);
                        ButtonGrid.SetValue(Grid.RowProperty, 0);
                        Row0.Height = GridLength.Auto;
                        AppBarFunctions.SetAppBar(this, ABEdge.Top);
                        _currentEdge = ABEdge.Top;
                        ClientSettings.Instance.LastDockPosition = ABEdge.Top;
                    }
                    break;
                case ABEdge.None:
                    if (Docked || (_currentEdge != ABEdge.None))
                    {
                        AppBarFunctions.SetAppBar(this, ABEdge.None, null, false);
                        _currentEdge = ABEdge.None;
                        UseNoneWindowStyle = false;
                        ShowTitleBar = true;
                        ResizeMode = ResizeMode.CanResizeWithGrip;
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens only absolute http or https addresses with Process.Start, so they go to the
        /// system's handler for the address. Relative text such as "page.html" and other schemes
        /// such as file: are logged and ignored.
        /// </summary>
        public void LaunchInWindow(String uri)
        {
            Uri target;
            if (!Uri.TryCreate(uri, UriKind.Absolute, out target)
                || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
            {
                _logger.LogE("PTR:0026-0 Only http and https addresses can be opened in a window.");
                return;
            }
            Process.Start(new ProcessStartInfo(target.AbsoluteUri));
        }

        /// <summary>
        /// A blank path leaves the current state untouched. Otherwise the whole file's text becomes
        /// the stored state.
        /// </summary>
        public void LoadCheckBoxesContent(string pathToExistingFile)
        {
            if (String.IsNullOrWhiteSpace(pathToExistingFile))
            {
                return;
            }

            _checkboxesChecked = File.ReadAllText(pathToExistingFile);
        }

        /// <summary>
        /// Returns the stored state, or "" when it is null.
        /// </summary>
        public Object GetSavedValues()
        {
            return _checkboxesChecked ?? "";
        }

        /// <summary>
        /// Returns true without writing when there is no state. It returns false for a blank path
        /// or one with no directory part, for example "state.csv". Otherwise it creates the folder
        /// if needed and overwrites the file with the state's ToString(). IO exceptions are not
        /// caught here; SaveCmd_Click logs them.
        /// </summary>
        public bool SaveCheckboxes(string completeFileSavePath)
        {
            if (_checkboxesChecked == null)
            {
                return true;
            }

            if (String.IsNullOrWhiteSpace(completeFileSavePath))
            {
                return false;
            }

            var dir = Path.GetDirectoryName(completeFileSavePath);

            if (String.IsNullOrWhiteSpace(dir))
            {
                return false;
            }

            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }

            using (var writer = new StreamWriter(completeFileSavePath, false))
            {
                writer.Write(_checkboxesChecked.ToString());
                writer.Flush();
            }

            return true;
        }

        /// <summary>
        /// Any object is accepted; it is written to disk later through ToString().
        /// </summary>
        public void SetSavedValues(Object checkboxListValue)
        {
            _checkboxesChecked = checkboxListValue;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Checkbox state shared by the file loaded on startup, the Get and Set methods, and the
        /// file written on Save.
        /// </summary>
        private object _checkboxesChecked;

        /// <summary>
        /// Recreated over _tempGuide by both DeployTest and GradeAllQuestions.
        /// </summary>
        private TestGuideHelper _guideHelper;
        private IRalbetoRepository _ralbetoContext;
        /// <summary>
        /// Guide XML handed by reference to TestGuideHelper and then stored on UserTest again.
        /// </summary>
        private XElement _tempGuide;
        /// <summary>
        /// Filled through the ref argument of IsProjectNavigable in DeployTest.
        /// </summary>
        private int _tempQuestionId;
        #endregion
    }
}
