/*
 * Lists the questions of the current user test in a side window, ordered by NavId, and lets the
 * user jump to one or leave the test through Save or Finish. Checking an item stores its id in
 * `_selectedQuestionId`, which `GoToCmd_Click` later hands to the QuestionTestRunner window before
 * closing this list. Save and Finish go through `OnGoto`, which closes the runner, opens a new
 * RootWindow carrying the test state and navigates it to a results, final-list or save-complete
 * page. `_questionTestRunnerNotifiedOfClose` keeps the closing handler from telling the runner a
 * second time that the list has closed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using MahApps.Metro;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.Controls;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.Presentation
{
    public partial class QuestionList
    {
        #region Properties

        private readonly ILog _logger;
        /// <summary>
        /// Set once the runner has been told directly that the list is closing, so the Closing
        /// handler skips its own notification.
        /// </summary>
        private bool _questionTestRunnerNotifiedOfClose;
        /// <summary>
        /// Stays 0 until an item is checked; ids below 1 are treated as no selection.
        /// </summary>
        private int _selectedQuestionId;

        /// <summary>
        /// Gets or sets the top coordinate of the parent window.
        /// </summary>
        public double ParentTop { get; set; }

        #endregion Properties

        public QuestionList()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(QuestionList));
            InitializeComponent();
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
        }

        public QuestionList(double parentTopCoordinate)
            : this()
        {
            ParentTop = parentTopCoordinate;
        }

        #region Events
        private async void FinishCmd_Click(object sender, RoutedEventArgs e)
        {
            await OnGoto(ESyncAction.Finish);
        }
        private async void GoToCmd_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until a question has been checked.
            if (_selectedQuestionId < 1) { return; }

            var runner = Application.Current.GetWindow<QuestionTestRunner>("QuestionTestRunnerWindow");
            if (runner != null)
            {
                // Must be set before `Close()` so the Closing handler does not notify the runner
                // again.
                _questionTestRunnerNotifiedOfClose = true;
                // The runner is moved to the chosen question first, then told the list is gone,
                // and only then does this window close.
                await runner.SetCurrentQuestionById(_selectedQuestionId);
                runner.QuestionListWindowClosed();
                Close();
            }
            else
            {
                _logger.LogE("QLS:9998 - Unable to locate QuestionTestRunner from QuestionListWindow.");
            }
        }

        /// <summary>Method is called when on Close CLick
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">   The e</param>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnQuestionChecked(object sender, RoutedEventArgs e)
        {
            // The handler expects its sender to be a QuestionListItemControl; the direct cast
            // throws for any other sender. An item whose DataContext is not a QuestionItem leaves
            // the selection unchanged.
            var item = (QuestionListItemControl)sender; var viewModel = item.DataContext as QuestionItem;

            if (viewModel != null) { _selectedQuestionId = viewModel.Id; }
        }

        private void QuestionListWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Covers closes not started by GoTo, such as the close button or the window frame.
            if (_questionTestRunnerNotifiedOfClose) { return; }
            var runner = Application.Current.GetWindow<QuestionTestRunner>("QuestionTestRunnerWindow");
            if (runner != null)
            {
                runner.QuestionListWindowClosed();
            }
            else
            {
                _logger.LogE("Unable to locate QuestionTestRunner from QuestionListWindow.");
            }
        }

        private void QuestionListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            DetermineTheme();
            // Puts the right edge 15 pixels inside the work area, e.g. width 1920 and ActualWidth
            // 400 give Left 1505.
            Left = SystemParameters.WorkArea.Width - ActualWidth - 15d;

            // With no parent top (within 1 of zero) the window sits 100 pixels from the top.
            // Otherwise it is anchored 25 pixels above the work-area bottom, e.g. height 1040 and
            // ActualHeight 600 give Top 415.
            if (Math.Abs(ParentTop) < 1d)
            {
                Top = 100d;
            }
            else
            {
                Top = SystemParameters.WorkArea.Height - ActualHeight - 25d;
            }

            // Saving is blocked for trial tests, for review mode and when the attempt check fails,
            // but the list still loads.
            if (IsTrialTest || UserTest.ReviewModeOn || !UserTest.ValidateAttempts())
            {
                SaveCmd.IsEnabled = false;
            }
            OnGetQuestionList();
        }

        private async void SaveCmd_Click(object sender, RoutedEventArgs e)
        {
            await OnGoto(ESyncAction.Save);
        }

        #endregion Events

        #region Methods

        /// <summary>Method for Determine Theme.
        /// </summary>
        private void DetermineTheme()
        {
            ThemeManager.DetectAppStyle(this);
            // The theme is matched by name from the client settings; the accent comes from the
            // current question's office application.
            var theme = ThemeManager.AppThemes.FirstOrDefault(acc => acc.Name == ClientSettings.Instance.CurrentAppThemeName);
            // Word and Word2013 share the Word accent, and Excel and Excel2013 share the Excel
            // accent. Any other value, or no current question, keeps the style found by
            // `DetectAppStyle`.
            switch (UserTest.GetCurrentQuestion()?.OfficeApp)
            {
                case EOfficeApp.Word: ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Word"), theme);
                    break;

                case EOfficeApp.Word2013: ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Word"), theme);
                    break;

                case EOfficeApp.Excel: ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Excel"), theme);
                    break;

                case EOfficeApp.Excel2013: ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Excel"), theme);
                    break;

                case EOfficeApp.Access: ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Access"), theme);
                    break;

                case EOfficeApp.PowerPoint: ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "PowerPoint"), theme);
                    break;

                case EOfficeApp.Outlook: ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Outlook"), theme);
                    break;
            }
        }

        /// <summary>Method for getting Question list</summary>
        private void OnGetQuestionList()
        {
            // A new collection replaces any earlier one on every load, and items are added to it
            // through `ItemsSource`.
            QuestionItems.ItemsSource = new ObservableCollection<QuestionItem>();

            try
            {
                foreach (var question in UserTest.Questions.OrderBy(q => q.NavId))
                {
                    ((ObservableCollection<QuestionItem>)QuestionItems.ItemsSource).Add(
                        new QuestionItem
                        {
                            Id = question.Id,
                            QuestionName = string.Format("({0:000000}) {1}", question.Id, question.Name),
                            Number = question.NavId,
                            Status = question.Status
                        });
                }
            }
            catch (Exception exp)
            {
                // If an exception happens partway through, the items added so far stay in the list
                // and an error dialog is shown.
                _logger.LogE("QLS:0002-0 " + GlobalRsrc.QuestionList_OnGetQuestionList_ErrorString);
                DialogFactory.CreateErrorDialog(GlobalRsrc.QuestionList_OnGetQuestionList_ErrorString, exp, "QLS:0002-0", true).ShowDialog();
            }
        }

        /// <summary>Method for executing save, save and go home or finish action</summary>
        /// <param name="action">Value of action to be taken</param>
        private async Task OnGoto(ESyncAction action)
        {
            var runner = Application.Current.GetWindow<QuestionTestRunner>("QuestionTestRunnerWindow");
            if (runner != null)
            {
                // The timer update is skipped when running as the validation tool.
                if (!ClientSettings.Instance.IsValidationTool) { runner.QListUpdateTimer(); }

                // The runner's own close work is awaited before its window is closed.
                await runner.ExternalClose();
                runner.Close();
            }
            else
            {
                // Without a runner no RootWindow is opened and this list stays open.
                _logger.LogE("QLS:0002  -  Unable to locate QuestionTestRunner from QuestionListWindow.");
                return;
            }
            // The new shell takes over the trial flag, signed user, test and communication object
            // from this window.
            var rootWindow = new RootWindow()
            {
                IsTrialTest = IsTrialTest,
                UserSigned = UserSigned,
                UserTest = UserTest,
                Test = Test,
                CommObject = CommObject
            };
            // Selected data is passed on only in the validation tool.
            if (ClientSettings.Instance.IsValidationTool) { rootWindow.SelectedData = SelectedData; }

            rootWindow.Show();
            // Trial and review take precedence over the action, so Finish in review mode still
            // leads to Results.
            if (IsTrialTest || UserTest.ReviewModeOn)
            {
                rootWindow.RootFrame.Navigate(new Results());
            }
            else if (action == ESyncAction.Finish)
            {
                rootWindow.RootFrame.Navigate(new FinalList());
            }
            else
            {
                // SaveComplete receives the action that was requested; from this window that is
                // Save.
                rootWindow.RootFrame.Navigate(new SaveComplete { SyncAction = action});
            }
            Close();
        }



        #endregion Methods
    }
}
