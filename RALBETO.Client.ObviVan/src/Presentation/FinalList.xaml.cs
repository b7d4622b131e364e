/*
 * Shows the current user test's questions in navigation order, lets the user tick some of them,
 * and sends them on to save, finish, results or back to the question runner. On load the page
 * fills the list, then turns the go-to and save buttons on or off from the remaining time, trial
 * or review mode and the attempt check. Each checkbox change adds or removes that question's id in
 * a shared list. The go-to handler reads that list to cut the test guide down to those questions,
 * then opens a new question runner window and closes this one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Controls;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;

namespace RALBETO.Client.ObviVan.Presentation {
    /// <summary>
    /// Final list page showing the test's questions before saving or finishing.
    /// </summary>
    public partial class FinalList : PageBase {
        private readonly ILog _logger;
        /// <summary>
        /// Holds the ids of checked rows. It is created on the first check event and stays null
        /// until then. While it is null or empty, GoToCmd_OnClick returns without doing anything.
        /// </summary>
        private List<int> _selectedQuestionIds;

        /// <summary>
        /// The default is false, but the constructor overwrites it from the client settings.
        /// </summary>
        public static readonly DependencyProperty IsDarkThemeProperty = DependencyProperty.Register("IsDarkTheme", typeof(bool), typeof(FinalList), new PropertyMetadata(false));
        public bool IsDarkTheme {
            get {
                return (bool)GetValue(IsDarkThemeProperty);
            }
            set {
                SetValue(IsDarkThemeProperty, value);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FinalList() {
            _logger = LoggingService.Instance.GetLogger(typeof(FinalList));
            InitializeComponent(); //init
            // The stored setting is cast straight to the WPF FlowDirection enum.
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
            IsDarkTheme = ClientSettings.Instance.IsDarkTheme;
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        private void FinalListPage_OnLoaded(object sender, RoutedEventArgs e) {
            RootWnd.LogoImg.Visibility = Visibility.Hidden;
            RootWnd.TitleText.Visibility = Visibility.Visible;
            RootWnd.TitleText.Text = RALBETO.Client.ObviVan.Resources.GlobalRsrc.titleFinalList;

            OnGetQuestionList();

            if (UserTest.Mode == ETestMode.Timed) {
                // Hours, minutes and seconds are summed into seconds, so 0h 1m 5s gives 65 and
                // enables going back. A remaining time of zero disables it.
                GoToCmd.IsEnabled = ((UserTest.RemainingTime.Hours * 3600) + (UserTest.RemainingTime.Minutes * 60) + (UserTest.RemainingTime.Seconds) > 0);
            }

            if (IsTrialTest || UserTest.ReviewModeOn)
                SaveCmd.IsEnabled = false;

            // The validation tool returns here, so the attempt check below is skipped and save
            // keeps the state set above.
            if (ClientSettings.Instance.IsValidationTool)
                return;

            if (!UserTest.ValidateAttempts())
                SaveCmd.IsEnabled = false;
        }

        private void FinishCmd_OnClick(object sender, RoutedEventArgs e) {
            // Trial and review runs show results without syncing. Other runs go to SaveComplete
            // with the Finish action.
            if (IsTrialTest || UserTest.ReviewModeOn)
                RootWnd.RootFrame.Navigate(new Results());
            else
                RootWnd.RootFrame.Navigate(new SaveComplete { SyncAction = ESyncAction.Finish });
        }

        private void GoToCmd_OnClick(object sender, RoutedEventArgs e) {
            try {

                //Goto selected questions, make sure there are Ids added
                if (_selectedQuestionIds == null || _selectedQuestionIds.Count == 0 || UserTest == null || UserTest.PracticeTestTestGuide == null)
                    return;

                XElement guide = UserTest.PracticeTestTestGuide;
                // The guide is passed by ref, and this same variable is then handed to SetGuide
                // after ResetQuestions.
                var helper = new TestGuideHelper(ref guide); //use helper to go back to questions-only in the guide

                helper.ResetQuestions(_selectedQuestionIds); //reset the guide to only the selected questions
                UserTest.SetGuide(guide); //set the new guide restored from the helper
                // The guide is replaced first and the question set second, both from the same id
                // list.
                UserTest.UpdateQuestions(_selectedQuestionIds);

                UserTest.NaviMode = ENavigationMode.Previous;

                // The runner gets this page's test, user test, signed user and comm object, so the
                // run carries on with the same state.
                var qtr = new QuestionTestRunner {
                    IsTrialTest = IsTrialTest,
                    UserSigned = RootWnd.UserSigned,
                    Test = Test,
                    UserTest = UserTest,
                    CommObject = RootWnd.CommObject
                };

                qtr.Show();
                RootWnd.Close();

            } catch (Exception ex) {
                _logger.LogE("FLS:9998 - Error trying to go to a list of selected question ids from fianl list to the question test runner.", ex);
            }

        }

        private void OnQuestionChecked(object sender, RoutedEventArgs e) {
            try {
                // Only events raised by a FinalListItemControl are handled; any other sender is
                // ignored.
                if (!(sender is FinalListItemControl ctrl)) return;

                if (_selectedQuestionIds == null)
                    _selectedQuestionIds = new List<int>();

                if (!(ctrl.DataContext is QuestionItem qi) || ctrl.ItemCheckB == null)
                    return;

                // IsChecked is a nullable bool, so an indeterminate (null) state counts as
                // unchecked and removes the id.
                if (ctrl.ItemCheckB.IsChecked != null && ctrl.ItemCheckB.IsChecked.Value) {
                    _selectedQuestionIds.Add(qi.Id);
                } else {
                    _selectedQuestionIds.Remove(qi.Id);
                }
            } catch (Exception ex) {
                _logger.LogE("FLS:9996 - Error while attempting to find checked items in control and add those items id's ti list in FinalList", ex);
            }
        }

        private void SaveCmd_OnClick(object sender, RoutedEventArgs e) {
            // Trial and review runs go to results without syncing, just as Finish does. Other runs
            // go to SaveComplete with the Save action.
            if (IsTrialTest || UserTest.ReviewModeOn) {
                RootWnd.RootFrame.Navigate(new Results());
            } else {
                RootWnd.RootFrame.Navigate(new SaveComplete { SyncAction = ESyncAction.Save });
            }
        }

        private void OnGetQuestionList() {
            var items = new ObservableCollection<QuestionItem>();

            try {

                // Rows are sorted by NavId, so questions with NavIds 3, 1, 2 are shown as 1, 2, 3.
                IEnumerable<IQuestion> qs = from q in UserTest.Questions
                                            orderby q.NavId
                                            select q;

                foreach (IQuestion q in qs) {
                    items.Add(new QuestionItem {
                        Id = q.Id,
                        QuestionName = $"({q.Id:000000}) {q.Name}",
                        Number = q.NavId,
                        Status = q.Status
                    });
                }
                // If building the list fails, the catch logs the error and the list keeps whatever
                // source it had before.
                QuestionItems.ItemsSource = new ObservableCollection<QuestionItem>(items);

            } catch (Exception ex) {
                _logger?.Error("FLS:0001 - Error while populating the Question list fo display in the FinalList UI page and withing FinalList.OnGetQuestionList();", ex);
            }
        }
    }
}
