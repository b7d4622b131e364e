/*
 * Shows the feedback for one answered question and decides where the test goes next. On load it
 * finds the question whose Id equals FeedId in UserTest.Questions, binds its name, number and
 * score, and numbers its instructions as point items with their correctness. Next and Retry both
 * end in OnGoNext, which either opens a QuestionTestRunner window and closes the root window,
 * opens the validation tool's code editor, or navigates to the final list. The root window's frame
 * and shared test state carry data between pages.
 */
#region Included namespace references

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.Models;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;

#endregion

namespace RALBETO.Client.ObviVan.Presentation
{
    public partial class Feedback : PageBase
    {
        private readonly ILog _logger;
        public Feedback()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(Feedback));
            InitializeComponent();
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
        }

        /// <summary>
        /// Must be set before the page loads, because the Loaded handler binds with it; an Id
        /// matching no question leaves the page unbound.
        /// </summary>
        public int FeedId { get; set; }

        private void NextCmd_OnClick(object sender, RoutedEventArgs e)
        {
            OnGoNext();
        }

        private void QuestionListCmd_OnClick(object sender, RoutedEventArgs e)
        {
            // Trial tests and review mode go to the results page instead of the final list.
            if (IsTrialTest || UserTest.ReviewModeOn)
            {
                RootWnd.RootFrame.Navigate(new Results());
                return;
            }
            RootWnd.RootFrame.Navigate( new FinalList() );
        }

        

        private void RetryCmd_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The question is reset before moving on; a failure in either call is only logged,
                // and the page stays where it is.
                UserTest.RetryQuestion(FeedId);
                OnGoNext();
            }
            catch (Exception ex)
            {
                _logger.LogE("FBK:9997 - Feedback.RetryCmd_OnClick() failed", ex);
            }
        }

        private void SaveCmd_OnClick(object sender, RoutedEventArgs e)
        {
            RootWnd.RootFrame.Navigate(new SaveComplete() { SyncAction = ESyncAction.Autosave });
        }

        private void TestFeedbackPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            RootWnd.TitleText.Text = RALBETO.Client.ObviVan.Resources.GlobalRsrc.titleFeedback;
            BindQuestion(FeedId);
            // In the validation tool Save is always off, and the return skips the attempts check.
            if (ClientSettings.Instance.IsValidationTool)
            {
                SaveCmd.IsEnabled = false;
                return;
            }
            // Each condition below can only disable Save, so Save stays enabled only when none of
            // them applies.
            if (IsTrialTest | UserTest.ReviewModeOn)
            {
                SaveCmd.IsEnabled = false;
            }
            if (!UserTest.ValidateAttempts())
            {
                SaveCmd.IsEnabled = false;
            }
        }

        private void TestFeedbackPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // After unload a later load binds nothing unless FeedId is set again or a question has
            // Id 0.
            FeedId = 0;
        }

        private void BindInstructions(List<IInstruction> instructions)
        {
            try
            {
                if( instructions == null ) return;
                // Numbers follow list order, so three instructions get the Numbers "1", "2" and
                // "3".
                var index = 1;
                var pitems = new List<PointItem>();
                instructions.ForEach(inst =>
                {
                    pitems.Add(new PointItem() { Id = inst.Id, Number = index.ToString(), PointText = inst.ExtractText, IsCorrect = inst.IsCorrect });
                    index++;
                });
                // A new collection replaces the ItemsSource on each bind, so points from an
                // earlier question are never merged in.
                PointCollectionControl.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<PointItem>(pitems);
            }
            catch (Exception ex)
            {
                _logger.LogE("FBK:0000 - Issue binding list of instructions to points in the feedback page", ex);
            }
        }

        private void BindQuestion(int questionId)
        {
            try
            {
                // If several questions share the Id, only the first is bound.
                var q = UserTest.Questions.FirstOrDefault(e => e.Id == questionId);
                if (q == null) return;
                // A question with a null Name throws at ToUpper; the catch below logs it and
                // leaves the page unbound.
                QuestionContainer.BoundItem = new QuestionFeedbackItem()
                {
                    Id = q.Id,
                    QuestionName = q.Name.ToUpper(),
                    Number = q.NavId,
                    Points = q.Score
                };
                BindInstructions(q.Instructions);
            }
            catch (Exception ex)
            {
                _logger.LogE("FBK:0001 - Issue binding question in feedback page.", ex);
            }
        }

        private void OnGoNext()
        {
            var guideHelper = new BusinessLogic.Models.TestGuideHelper(UserTest.PracticeTestTestGuide);
            // With no submission entries but at least one editor entry (for example 0 and 2),
            // NaviMode becomes ModeA2 before the navigability check reads the guide.
            if (guideHelper.CountItems(ENavigationCount.QuestionIdSubmission) == 0 && guideHelper.CountItems(ENavigationCount.QuestionIdEditor) > 0)
            {
                UserTest.NaviMode = ENavigationMode.ModeA2;
            }
            if (guideHelper.IsNavigable())
            {
                // The runner takes its state from this page and the root window; after Show the
                // root window is closed, so the runner carries on the test.
                var runner = new QuestionTestRunner()
                {
                    IsTrialTest = IsTrialTest,
                    UserSigned = RootWnd.UserSigned,
                    Test = Test,
                    UserTest = UserTest,
                    CommObject = RootWnd.CommObject,
                };

              
                if (ClientSettings.Instance.IsValidationTool)
                {
                    runner.SelectedData = RootWnd.SelectedData;
                }

                runner.Show();
                RootWnd.Close();
                return;

            }

            if (ClientSettings.Instance.IsValidationTool)
            {
                // A validation-tool run with at most one question opens the code editor in
                // Training mode rather than the final list.
                if (UserTest.NumberOfQuestions <= 1)
                {
                    var codeEditor = new PresentationVt.CodeEditor(new ValidationToolRespository(RootWnd.CommObject.UserProxyDataHandler.Proxy), true, ETestRunType.Training)
                    {
                        SelectedData = RootWnd.SelectedData,
                        UserSigned = RootWnd.UserSigned,
                        CommObject = RootWnd.CommObject
                    };
                    codeEditor.Show();
                    RootWnd.Close();
                    return;
                }
                RootWnd.RootFrame.Navigate(new FinalList());
            }
            else
            {
                RootWnd.RootFrame.Navigate(new FinalList());
            }
        }
    }
}
