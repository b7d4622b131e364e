using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using log4net;
using MahApps.Metro;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.VC.Engine;
using RALBETO.VC.Engine.Dynamic.Code;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Runs a question test one question at a time: the question counterpart of ProjectTestRunner.
    /// For the current question of the guide it compiles the question's script (the VC engine), whose
    /// pre-pass opens the Office application with the sample documents; Submit runs the validation
    /// pass and scores the points into the guide. Training shows the feedback page after each
    /// question; the other modes go on to the next question, and at the end to the final list (trial
    /// and review runs: the results). The question list and the help box float beside it and call
    /// back (SetCurrentQuestionById, QListUpdateTimer, ExternalClose, *WindowClosed).
    /// </summary>
    public partial class QuestionTestRunner : WindowBase
    {
        private readonly ILog _logger;

        private TestGuideHelper _guideHelper;
        private XElement _guide;
        private int _currentQuestionId;
        private bool _leaving;

        public QuestionTestRunner()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(QuestionTestRunner));
            InitializeComponent();
            // A bar at the top left of the work area, a fifth of its height, over the Office window.
            // The right 480 px stay free for the question list (450 wide) and the help box (420),
            // which place themselves at the right edge, from Top 100 when this window is at the top.
            Width = Math.Max(SystemParameters.WorkArea.Width - 480, 400);
            Height = SystemParameters.WorkArea.Height / 5;
            Left = 0;
            Top = 0;
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
        }

        private bool IsReviewRun
        {
            get { return IsReviewTest || UserTest.ReviewModeOn; }
        }

        #region Called by the question list and the help box

        /// <summary>
        /// Go To from the question list: the question on screen is closed and the chosen one is
        /// made current and deployed.
        /// </summary>
        public async Task SetCurrentQuestionById(int id)
        {
            if (_guideHelper == null || id < 1) return;

            DisableButtons();
            await CloseOfficeAppAsync();
            _guideHelper.SetCurrentQuestionById(id);
            UserTest.SetGuide(_guide);
            await DeployQuestion(id);
        }

        public void QuestionListWindowClosed()
        {
            QuestionListCmd.IsEnabled = true;
            if (_currentQuestionId > 0) EnableButtons();
        }

        public void HelpBoxWindowClosed()
        {
            HelpCmd.IsEnabled = true;
        }

        /// <summary>
        /// Pauses the clock and stores the remaining and elapsed times on the user test, which the
        /// save page sends to the server.
        /// </summary>
        public void QListUpdateTimer()
        {
            StopCountDown();
        }

        /// <summary>
        /// Save or Finish from the question list: the clock stops and the Office application is
        /// closed before the list closes this window and opens the next page.
        /// </summary>
        public async Task ExternalClose()
        {
            _leaving = true;
            CountDownTimerControl.PauseTimer();
            CloseHelpBox();
            await CloseOfficeAppAsync();
        }

        #endregion

        #region Events

        private async void QuestionTestRunnerWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (UserTest == null || UserTest.PracticeTestTestGuide == null)
            {
                DialogFactory.CreateErrorDialog(GlobalRsrc.txtNoGuide, "QTR:0001-0").ShowDialog();
                _leaving = true;
                Close();
                return;
            }

            TestNameText.Text = UserTest.Name;
            SetUpCountDown();

            _guide = UserTest.PracticeTestTestGuide;
            _guideHelper = new TestGuideHelper(ref _guide);

            // The current question of the guide is resumed; without one (all done, skipped or set
            // aside) the next to see is chosen.
            var id = _guideHelper.CountItems(ENavigationCount.Current) > 0
                         ? UserTest.GetCurrentQuestionId()
                         : SelectNextQuestionId();
            UserTest.SetGuide(_guide);

            // A timed test resumed with no time left ends at once, as when its time runs out.
            if (id < 1 || UserTest.Mode != ETestMode.Training && !IsReviewRun && !CountDownTimerControl.IsCountDown)
            {
                NavigateToEnd();
                return;
            }

            DisableButtons();
            await CopySampleDocumentsAsync();
            await DeployQuestion(id);
            StartCountDown();
        }

        private void QuestionTestRunnerWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (_leaving) return;

            // Closed some other way (e.g. Alt+F4): the clock is kept on the user test and the
            // Office application is closed.
            StopCountDown();
            CloseHelpBox();
            if (UserTest != null && UserTest.CodeCompiler != null)
            {
                var app = UserTest.CodeCompiler.Application;
                UserTest.CodeCompiler.CallDynamicCloseDialogsMethod();
                UserTest.CodeCompiler.CallDynamicCloseAppMethod();
                UserTest.SetCompiler(null);
                MsOfficeHelper.Instance.KillProcess(MsOfficeHelper.Instance.GetCurrentAppProcessName(app));
            }
        }

        /// <summary>
        /// Time is up: the question on screen is graded and the test goes to its end page.
        /// </summary>
        private async void CountDownTimerControl_OnCountDownComplete(object sender, EventArgs e)
        {
            StopCountDown();
            DisableButtons();
            CountDownTimerControl.Background = Brushes.Red;
            CountDownTimerControl.Foreground = Brushes.White;
            DialogFactory.CreateMessageDialogOk(GlobalRsrc.txtMaxTime).ShowDialog();

            if (_currentQuestionId > 0)
            {
                GradeCurrentQuestion();
                await CloseOfficeAppAsync();
            }
            NavigateToEnd();
        }

        private void CountDownTimerControl_OnCountDownTick(object sender, EventArgs e)
        {
            // The timer turns red once less than a minute is left.
            if (CountDownTimerControl.TimeSpan.TotalSeconds < 60)
            {
                CountDownTimerControl.Background = Brushes.Red;
                CountDownTimerControl.Foreground = Brushes.White;
            }
        }

        /// <summary>
        /// The help box stays single: the button is off while it is open (HelpBoxWindowClosed).
        /// </summary>
        private void HelpCmd_Click(object sender, RoutedEventArgs e)
        {
            var help = WithSession(new HelpBox { ParentTop = Top });

            HelpCmd.IsEnabled = false;
            help.Show();
        }

        private void QuestionListCmd_Click(object sender, RoutedEventArgs e)
        {
            var list = WithSession(new QuestionList(Top));

            // The runner waits while the list is open; the list calls QuestionListWindowClosed.
            DisableButtons();
            QuestionListCmd.IsEnabled = false;
            list.Show();
        }

        /// <summary>
        /// Closes the Office application and deploys the same question again from its sample
        /// documents, after the learner confirms.
        /// </summary>
        private async void ResetCmd_Click(object sender, RoutedEventArgs e)
        {
            bool? result = DialogFactory.CreateMessageDialog(GlobalRsrc.QContainer_btnReset_Click_AreYouSureDialog).ShowDialog();
            if (result != true) return;

            DisableButtons();
            var id = _currentQuestionId;
            await CloseOfficeAppAsync();
            _guideHelper.ResetQuestion(id);
            UserTest.SetGuide(_guide);
            await DeployQuestion(id);
        }

        /// <summary>
        /// Sets the question aside (marked, not seen); such questions come back after the unseen
        /// ones.
        /// </summary>
        private async void MarkCmd_Click(object sender, RoutedEventArgs e)
        {
            DisableButtons();
            _guideHelper.SetAction(EQuestionAction.StartUs, false);
            _guideHelper.SetAction(EQuestionAction.Marked, true);
            _guideHelper.SetAction(EQuestionAction.MakeCurrent, false);
            await LeaveQuestionAsync();
        }

        private async void SkipCmd_Click(object sender, RoutedEventArgs e)
        {
            DisableButtons();
            _guideHelper.SetNavigation(ENavigationAction.Skip, true);
            await LeaveQuestionAsync();
        }

        /// <summary>
        /// Grades the question on screen. Training shows its feedback; the other modes go on.
        /// </summary>
        private async void SubmitCmd_Click(object sender, RoutedEventArgs e)
        {
            DisableButtons();
            var id = _currentQuestionId;
            GradeCurrentQuestion();
            await CloseOfficeAppAsync();

            if (UserTest.Mode == ETestMode.Training && !IsReviewRun)
            {
                NavigateToFeedback(id);
                return;
            }

            await GoToNextQuestion();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The sample documents of the test are copied into the sample-documents folder, where the
        /// question scripts open them. True when there are none or the copy succeeded.
        /// </summary>
        private async Task<bool> CopySampleDocumentsAsync()
        {
            var templates = new List<string>();
            var rootDefault = ClientPaths.Instance.GetSampleDocsLanguagePathBuild(ClientSettings.Instance.CurrentLanguagePrefix);
            // A resumed test has no Test; the user test carries its test id.
            var testId = Test != null ? Test.Id : UserTest.Id;
            try
            {
                var results = await RepositoryFactory.Instance.CreateRalbetoRepository(CommObject.UserProxyDataHandler.Proxy).GetSampleDocumentsForTestAsync(testId, ClientSettings.Instance.CurrentLanguagePrefix);
                templates = results.Select(res => res.FilePath).Distinct().ToList();
                if (templates.Count == 0) return true;
            }
            catch (Exception ex)
            {
                _logger.LogE("QTR:0002-0 ->" + GlobalRsrc.QuestionTestRunner_CopySampleDocuments_ErrorGettingQuestionResources, ex);
                DialogFactory.CreateErrorDialog(GlobalRsrc.QuestionTestRunner_CopySampleDocuments_ErrorGettingQuestionResources, ex, "QTR:0002-0").ShowDialog();
                return false;
            }

            try
            {
                if (await FileIoHelper.CopyFilesAsync(rootDefault, templates, ClientPaths.Instance.MySampleDocumentsRoot)) return true;
            }
            catch (Exception ex)
            {
                _logger.LogE("QTR:0002-1 ->" + GlobalRsrc.QuestionTestRunner_CopySampleDocuments_CopyResourcesError, ex);
                DialogFactory.CreateErrorDialog(GlobalRsrc.QuestionTestRunner_CopySampleDocuments_CopyResourcesError, ex, "QTR:0002-1").ShowDialog();
            }

            return false;
        }

        /// <summary>
        /// Shows the question, marks it seen and compiles its script; the pre-pass opens the
        /// Office application. A script that fails there is reported and the question skipped.
        /// </summary>
        private async Task DeployQuestion(int id)
        {
            var question = UserTest.GetQuestion(id);
            if (question == null)
            {
                _logger.LogE(string.Format("QTR:0003-0 Question {0} of the guide is not in the test.", id));
                // Seen and skipped, so that it is not chosen again.
                _guideHelper.SetAction(EQuestionAction.StartUs, true);
                _guideHelper.SetNavigation(ENavigationAction.Skip, true);
                UserTest.SetGuide(_guide);
                await GoToNextQuestion();
                return;
            }

            _currentQuestionId = id;
            _guideHelper.SetAction(EQuestionAction.StartUs, true);
            UserTest.SetGuide(_guide);
            UserTest.UpdateQuestion(id);

            DetermineTheme(question.OfficeApp);
            ShowQuestion(question);
            BusyGrid.Visibility = Visibility.Visible;

            var errors = new StringBuilder();
            var deployed = false;
            try
            {
                var assembly = Factory.Instance.CreateQuestionAssembly(ref question);
                var compiler = new Compiler(assembly);
                UserTest.SetCompiler(compiler);
                // Let the busy indicator render before the compile and Office start block the UI
                // thread, where the Office automation has to run.
                await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
                deployed = compiler.TestPreCodeCompiler(ref errors);
            }
            catch (Exception ex)
            {
                _logger.LogE("QTR:0003-1 An error occured while executing the pre-validation code.", ex);
                errors.AppendLine(ex.Message);
            }
            BusyGrid.Visibility = Visibility.Collapsed;

            if (!deployed)
            {
                ShowUserPreValidationCodeError(id, errors);
                _guideHelper.SetNavigation(ENavigationAction.Skip, true);
                await LeaveQuestionAsync();
                return;
            }

            EnableButtons();
        }

        /// <summary>
        /// Runs the validation pass of the question on screen and scores its points into the guide
        /// (answered, evaluated, no longer current).
        /// </summary>
        private void GradeCurrentQuestion()
        {
            object results = null;
            var errors = new StringBuilder();
            try
            {
                if (UserTest.CodeCompiler != null)
                    results = UserTest.CodeCompiler.TestValidationCodeCompiler(ref errors);
            }
            catch (Exception ex)
            {
                _logger.LogE("QTR:0004-0 An error while executing the post-validation code.", ex);
                errors.AppendLine(ex.Message);
            }

            var points = results as object[];
            if (points == null)
            {
                DialogFactory.CreateErrorDialog("There was an error with the Question Script. Please see the details below.", errors, "QTR:0004-1").ShowDialog();
            }

            try
            {
                _guideHelper.SetNavigation(ENavigationAction.Forward, true, points);
            }
            catch (Exception ex)
            {
                // The validation tool refuses a script whose point count differs from the
                // instructions.
                _logger.LogE("QTR:0004-2 The question could not be scored.", ex);
                DialogFactory.CreateErrorDialog(ex.Message, ex, "QTR:0004-2").ShowDialog();
                // Scoring stopped before the question was released, so it is released here and
                // the test moves on.
                _guideHelper.SetAction(EQuestionAction.MakeCurrent, false);
            }

            UserTest.SetGuide(_guide);
            UserTest.UpdateQuestion(_currentQuestionId);
        }

        /// <summary>
        /// Unseen questions first, then those set aside; 0 when none is left.
        /// </summary>
        private int SelectNextQuestionId()
        {
            var id = 0;
            var isNew = false;
            var isFirstTime = false;

            if (_guideHelper.CountItems(ENavigationCount.NotToSee) > 0
                && _guideHelper.IsNavigable(ref id, ref isNew, ref isFirstTime, ENavigationMode.NaviMode))
                return id;

            if (_guideHelper.CountItems(ENavigationCount.ToSeeLater) > 0
                && _guideHelper.IsNavigable(ref id, ref isNew, ref isFirstTime, ENavigationMode.NaviToSeeLater))
                return id;

            return 0;
        }

        /// <summary>
        /// After the guide entry of the question on screen has been changed: the change is kept on
        /// the user test, the Office application is closed and the next question comes up.
        /// </summary>
        private async Task LeaveQuestionAsync()
        {
            UserTest.SetGuide(_guide);
            UserTest.UpdateQuestion(_currentQuestionId);
            await CloseOfficeAppAsync();
            await GoToNextQuestion();
        }

        private async Task GoToNextQuestion()
        {
            var id = SelectNextQuestionId();
            UserTest.SetGuide(_guide);

            if (id < 1)
            {
                StopCountDown();
                NavigateToEnd();
                return;
            }

            await DeployQuestion(id);
        }

        /// <summary>
        /// Calls the script's close methods and ends the Office process; the compiler is dropped.
        /// </summary>
        private async Task CloseOfficeAppAsync()
        {
            var compiler = UserTest == null ? null : UserTest.CodeCompiler;
            if (compiler == null) return;

            var app = compiler.Application;
            try
            {
                await compiler.CallDynamicCloseDialogsMethodAsync();
                await compiler.CallDynamicCloseAppMethodAsync();
                // PowerPoint needs a second, final close call after the first one.
                if (app == EOfficeApp.PowerPoint)
                    await compiler.CallDynamicFinalCloseAppMethodAsync();
            }
            catch (Exception ex)
            {
                _logger.LogE("QTR:0005-0 Failed attempt at COM call to OfficeApplication.Quit().", ex);
            }

            try
            {
                await MsOfficeHelper.Instance.KillProcessAsync(app);
            }
            catch (Exception ex)
            {
                _logger.LogE("QTR:0005-1 Error while attempting to kill office process", ex);
            }

            UserTest.SetCompiler(null);
        }

        /// <summary>
        /// The accent follows the Office application of the question; both versions of Word and
        /// Excel share one accent. Other applications keep the detected style.
        /// </summary>
        private void DetermineTheme(EOfficeApp officeApp)
        {
            ThemeManager.DetectAppStyle(this);
            var theme = ThemeManager.AppThemes.FirstOrDefault(acc => acc.Name == ClientSettings.Instance.CurrentAppThemeName);
            string accentName = null;
            switch (officeApp)
            {
                case EOfficeApp.Word:
                case EOfficeApp.Word2003:
                case EOfficeApp.Word2013:
                case EOfficeApp.WordA:
                    accentName = "Word";
                    break;
                case EOfficeApp.Excel:
                case EOfficeApp.Excel2003:
                case EOfficeApp.Excel2013:
                case EOfficeApp.ExcelSupported:
                    accentName = "Excel";
                    break;
                case EOfficeApp.PowerPoint:
                    accentName = "PowerPoint";
                    break;
                case EOfficeApp.Outlook:
                    accentName = "Outlook";
                    break;
                case EOfficeApp.Access:
                    accentName = "Access";
                    break;
            }

            var accent = ThemeManager.Accents.FirstOrDefault(acc => acc.Name == accentName);
            if (accent != null)
                ThemeManager.ChangeAppStyle(this, accent, theme);
        }

        private void ShowQuestion(IQuestion question)
        {
            var number = question.NavId > 0 ? question.NavId : UserTest.Questions.IndexOf(question) + 1;
            QuestionNumberLabel.Content = string.Format("{0} / {1}", number, UserTest.Questions.Count);
            QuestionNameText.Text = question.Name;
            // The id is padded to six digits. For example, 42 shows as "ID: 000042".
            QuestionIdLabel.Content = string.Format("ID: {0:000000}", question.Id);
            InstructionItems.ItemsSource = question.Instructions;
        }

        private void ShowUserPreValidationCodeError(long id, StringBuilder errors)
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("{0} (#{1:000000}).", GlobalRsrc.txtQuestionSkip, id));
            sb.AppendLine();
            sb.AppendLine(GlobalRsrc.txtDetail + ":");
            sb.AppendLine(errors.ToString());
            DialogFactory.CreateErrorDialog("The question's Pre-Code validation failed.", sb, "QTR:0003-2").ShowDialog();
        }

        /// <summary>
        /// Training and review runs count the time spent upwards; the other modes count the
        /// remaining time down. A timed test with no time left does not count (the runner ends it).
        /// </summary>
        private void SetUpCountDown()
        {
            var remaining = ToTimeSpan(UserTest.RemainingTime);

            CountDownTimerControl.IsCountDown = UserTest.Mode != ETestMode.Training && !IsReviewRun && remaining > TimeSpan.Zero;
            CountDownTimerControl.TimeSpan = CountDownTimerControl.IsCountDown ? remaining : TimeSpan.Zero;
            CountDownTimerControl.ElapsedTimeSpan = ToTimeSpan(UserTest.ElapsedTime);
        }

        private void StartCountDown()
        {
            if (!_leaving) CountDownTimerControl.StartTimer();
        }

        /// <summary>
        /// The clock is paused before its values are copied to UserTest, so the stored times do not
        /// move.
        /// </summary>
        private void StopCountDown()
        {
            CountDownTimerControl.PauseTimer();
            if (UserTest == null) return;

            var remaining = CountDownTimerControl.IsCountDown
                                ? CountDownTimerControl.TimeSpan
                                : ToTimeSpan(UserTest.RemainingTime);
            UserTest.UpdateTimes(remaining, CountDownTimerControl.ElapsedTimeSpan);
        }

        /// <summary>
        /// A clock value of the user test as a TimeSpan; none counts as zero.
        /// </summary>
        private static TimeSpan ToTimeSpan(TestTime time)
        {
            return time == null ? TimeSpan.Zero : new TimeSpan(time.Hours, time.Minutes, time.Seconds);
        }

        private void DisableButtons()
        {
            ResetCmd.IsEnabled = false;
            MarkCmd.IsEnabled = false;
            SkipCmd.IsEnabled = false;
            SubmitCmd.IsEnabled = false;
        }

        private void EnableButtons()
        {
            ResetCmd.IsEnabled = true;
            MarkCmd.IsEnabled = true;
            SkipCmd.IsEnabled = true;
            SubmitCmd.IsEnabled = true;
        }

        private void CloseHelpBox()
        {
            var help = Application.Current.GetWindow<HelpBox>("HelpBoxWindow");
            if (help != null) help.Close();
        }

        /// <summary>
        /// Hands the session on to a window this runner opens (the validation tool's selection
        /// only in the validation tool).
        /// </summary>
        private T WithSession<T>(T window) where T : WindowBase
        {
            window.IsTrialTest = IsTrialTest;
            window.IsReviewTest = IsReviewTest;
            window.UserSigned = UserSigned;
            window.Test = Test;
            window.UserTest = UserTest;
            window.CommObject = CommObject;
            if (ClientSettings.Instance.IsValidationTool) window.SelectedData = SelectedData;
            return window;
        }

        /// <summary>
        /// Training: the feedback of the question just graded, in a new root window.
        /// </summary>
        private void NavigateToFeedback(int questionId)
        {
            StopCountDown();
            _leaving = true;
            CloseHelpBox();
            var root = WithSession(new RootWindow());
            root.Show();
            root.RootFrame.Navigate(new Feedback { FeedId = questionId });
            Close();
        }

        /// <summary>
        /// No question left: trial and review runs end on the results, the others on the final
        /// list, where the test is saved or finished.
        /// </summary>
        private void NavigateToEnd()
        {
            _leaving = true;
            CloseHelpBox();
            var list = Application.Current.GetWindow<QuestionList>("QuestionListWindow");
            if (list != null) list.Close();
            var root = WithSession(new RootWindow());
            root.Show();
            if (IsTrialTest || IsReviewRun)
                root.RootFrame.Navigate(new Results());
            else
                root.RootFrame.Navigate(new FinalList());
            Close();
        }

        #endregion
    }
}
