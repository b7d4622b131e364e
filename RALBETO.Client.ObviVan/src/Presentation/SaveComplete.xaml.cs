/*
 * Shows the outcome of saving or completing a user test. When the page loads it removes sample
 * documents, restores Outlook values for Outlook tests, and sets the window title from SyncAction.
 * It then dispatches to the save or complete routine. Those routines call the practice test
 * repository asynchronously and replace the wait control with a success or failure message. Retry
 * runs the same action again, and Next goes to Results after Complete or to SavedTest otherwise.
 * SyncAction must be set before the page loads, because Page_Loaded reads it to choose the title
 * and the action.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Xml.Linq;

using log4net;

using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.Presentation
{
	/// <summary>
	///     Interaction logic for SaveComplete.xaml
	/// </summary>
	public partial class SaveComplete : PageBase
	{
		#region Class Members

		private readonly ILog _logger;

		/// <summary>
		/// Localized texts are read once in the constructor in the client's culture, so a later
		/// culture change does not update them on this page.
		/// </summary>
		private readonly string _strClientError;
		private readonly string _strCompleteEr;
		private readonly string _strCompleteOk;
		private readonly string _strSaveEr;
		private readonly string _strSaveOk;
		private readonly string _strThanks;
		private readonly string _strTitleCom;
		private readonly string _strTitleSav;

		/// <summary>
		/// When this is unset, each read of PracticeTestContext builds a new PracticeTestRepository
		/// over the current user proxy instead of storing one here.
		/// </summary>
		private IPracticeTestRepository _practiceTestContext;

		#endregion

		#region Constructors

		public SaveComplete()
        {
            // The manager is registered and the locale is changed before any lookup, so every
            // GetResourceString call below resolves under "GlobalRsrc" in the configured culture.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);
            _strClientError = ResourceManagerService.GetResourceString("GlobalRsrc", "txtClientError");
            _strTitleSav = ResourceManagerService.GetResourceString("GlobalRsrc", "titleSave");
            _strTitleCom = ResourceManagerService.GetResourceString("GlobalRsrc", "titleComplete");
            _strThanks = ResourceManagerService.GetResourceString("GlobalRsrc", "txtThanks");
            _strSaveOk = ResourceManagerService.GetResourceString("GlobalRsrc", "txtSavedOK");
            _strSaveEr = ResourceManagerService.GetResourceString("GlobalRsrc", "txtNotSaved");
            _strCompleteOk = ResourceManagerService.GetResourceString("GlobalRsrc", "txtCompOK");
            _strCompleteEr = ResourceManagerService.GetResourceString("GlobalRsrc", "txtNotComp");

            InitializeComponent();

            // The page-level context starts as a failure message. Results are later bound to
            // MessageContainer.DataContext directly, which overrides this for that container.
            DataContext = new SyncMessageItem("Error", "we are trying to fix this right now.", false);
            _logger = LoggingService.Instance.GetLogger(typeof(SaveComplete));

            // The numeric client setting is cast straight to FlowDirection, so the page lays out
            // right-to-left when the language needs it.
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
        }

		#endregion

		#region Properties

		public IPracticeTestRepository PracticeTestContext
        {
            get
            {
                return _practiceTestContext ?? (new PracticeTestRepository(RootWnd.CommObject.UserProxyDataHandler.Proxy));
            }
            set { _practiceTestContext = value; }
        }

        /// <summary>
        /// Decides three things: the window title, whether OnDoAction saves or completes, and which
        /// page OnGoNext opens.
        /// </summary>
        public ESyncAction SyncAction { get; set; }

        #endregion

        #region Private Methods

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            OnGoNext();
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            OnRetry();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // A cleanup failure thrown here is only traced, so the save or complete step still
            // runs.
            try
            {
                FileIoHelper.DeleteSampleDocsUserDirectoryAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            // Restore outlook values
            if (UserTest.StrProducts?.ToLower() == "outlook")
            {        
                try
                {
                    // Version 2010 maps to "14", and any other version maps to "15".
                    string versionNum = UserTest.Version == 2010 ? "14" : "15";
                    OutlookHandle outlook = new OutlookHandle();
                    string lang = ClientSettings.Instance.CurrentLanguagePrefix;
                    outlook.RestoreOutlookValues(lang, versionNum);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                
            }




            // Only Save and Complete set a title. Any other value leaves the current title text
            // unchanged.
            switch (SyncAction)
            {
                case ESyncAction.Save:
                    RootWnd.TitleText.Text = _strTitleSav;
                    break;
                case ESyncAction.Complete:
                    RootWnd.TitleText.Text = _strTitleCom;
                    break;
            }

            OnDoAction(SyncAction);
        }

        private async void OnCompleteTest()
        {
            // Rate is called before the try block and before FinalScore is read in the service
            // call below.
            UserTest.Rate();

            try
            {
                // Review and trial runs never reach the server. They show the completed message
                // with IsSuccess true at once.
                if (RootWnd.IsReviewTest || UserTest.ReviewModeOn || IsTrialTest || RootWnd.IsTrialTest)
                {
                    WaitCtrl.Visibility = Visibility.Collapsed;
                    MessageContainer.DataContext = new SyncMessageItem
                    {
                        IsSuccess = true,
                        SubmessageText = _strThanks,
                        MessageText = _strCompleteOk
                    };
                    MessageContainer.Visibility = Visibility.Visible;
                    return;
                }

                // OnDoCompleteTest turns a null response or a service exception into false, so
                // those cases still reach the failure message below instead of the catch.
                var result = await OnDoCompleteTest(UserTest.UserTestId,
                    UserTest.GetCurrentQuestionId(), UserTest.PracticeTestTestGuide,
                    UserTest.RemainingTime.Hours, UserTest.RemainingTime.Minutes,
                    UserTest.RemainingTime.Seconds, UserTest.FinalScore.Status, UserTest.FinalScore.Points);

                WaitCtrl.Visibility = Visibility.Collapsed;
                MessageContainer.DataContext = new SyncMessageItem
                {
                    IsSuccess = result,
                    SubmessageText = _strThanks,
                    MessageText = result ? _strCompleteOk : _strCompleteEr
                };
                MessageContainer.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // The error is only logged here. The wait control stays visible, and no result
                // message appears.
                _logger.LogE("SaveComplete.OnCompleteTest() service", ex);
            }
        }

        private void OnCompleteTestVt()
        {
            MessageBox.Show("This method is not suppose to be called: OnCompleteTestVt");
        }

        private void OnDoAction(ESyncAction action)
        {
            // Resetting to the waiting state first means a retry hides the previous result message
            // while the new call runs.
            MessageContainer.Visibility = Visibility.Collapsed;
            WaitCtrl.Visibility = Visibility.Visible;
            try
            {
                // Finish and SaveRemote are the same value as Complete, and Autosave and SaveLocal the
                // same as Save, so every action sent here has a case.
                switch (action)
                {
                    case ESyncAction.Save:
                        if (RALBETO.Client.Common.Global.ClientSettings.Instance.IsValidationTool)
                        {
                            OnSaveTestVt(); 
                        }
                        else
                        {
                            OnSaveTest();
                        }

                        break;
                    case ESyncAction.Complete:
                        if (RALBETO.Client.Common.Global.ClientSettings.Instance.IsValidationTool)
                        {
                            OnCompleteTestVt();
                        }
                        else
                        {
                            OnCompleteTest();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Shows an error dialog with code "254546" for exceptions that reach this handler
                // from the dispatch.
                DialogFactory.CreateErrorDialog(
                            "An error occured while attempting to persist th user test.",
                            e,
                            "254546",
                            true
                            ).ShowDialog();
            }
        }

        /// <summary>
        /// Returns true only when the response's Success equals 1. For example, Success 0 gives
        /// false, and so does a null response or an exception, which is logged with code CE:0003.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> OnDoCompleteTest(long userTestId, long curQuestionId, XElement guide,
            int hrs, int min, int sec, int status, long score)
        {
            try
            {
                var result = await PracticeTestContext.CompleteUserTestAsync(userTestId, hrs, min, sec, curQuestionId, status, score, guide);

                if (result != null)
                {
                    return result.Success == 1;
                }
            }
            catch (Exception e)
            {
                _logger.LogE("CE:0003 - " + _strClientError
                              + " 'SavedTest : CompleteUserTestAsync'.", e);
            }
            return false;
        }

        private void OnDoCompleteTestVt(out CallResult result, long userId, long userTestId, long curQuestionId,
            XElement guide, int hrs, int min, int sec, int status, long score, EClientServer server, ProxyHandler proxy)
        {
            // Always hands back a null result after showing a message box.
            result = null;
            MessageBox.Show("OnDoCompleteTestVt is being called and it's not supposed to");
        }

        /// <summary>
        /// Works like OnDoCompleteTest but calls SaveUserTestAsync, passing 0 where the status
        /// goes. On an exception it logs, when a logger exists, shows an error dialog with code
        /// "4621", and returns false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> OnDoSaveTest(long userTestId, long curQuestionId, XElement guide, int hrs, int min, int sec)
        {
            try
            {
                var result = await PracticeTestContext.SaveUserTestAsync(userTestId, hrs, min, sec, curQuestionId, 0, guide);

                if (result != null)
                {
                    return result.Success == 1;                    
                }

            }
            catch (Exception e)
            {
                    if (_logger != null) { _logger.Error("SaveComplete.OnDoSaveTest() service", e); }

                    DialogFactory.CreateErrorDialog(
                        "Error",
                        e,
                        "4621",
                        true).ShowDialog();
            }
            return false;
        }

        private void OnDoSaveTestVt(out CallResult result, long userId, long userTestId, long curQuestionId, XElement guide,
                         int hrs, int min, int sec, EClientServer server, ProxyHandler proxy)
        {
            // Produces a fresh CallResult without contacting any server.
            result = new CallResult();
        }

        private void OnGoNext()
        {
            // A completed test keeps its user test and test on the root window so Results can read
            // them.
            if (SyncAction == ESyncAction.Complete)
            {
                var nxtForm = new Results();
                RootWnd.UserTest = UserTest;
                RootWnd.Test = Test;
                RootWnd.RootFrame.Navigate(nxtForm);
            }
            else
            {
                // Any other action clears the user test, the credentials, the code and TestID, so
                // SavedTest starts with no active session.
                var nxtForm = new SavedTest();
                RootWnd.UserTest = null;
                RootWnd.Test = null;
                RootWnd.CommObject.Username = string.Empty;
                RootWnd.CommObject.Password = string.Empty;
                RootWnd.CommObject.Code = string.Empty;
                RootWnd.CommObject.TestID = 0;
                RootWnd.RootFrame.Navigate(nxtForm);
            }
        }

        private void OnRetry()
        {
            // Retry repeats whichever action SyncAction names, which resets the UI to the waiting
            // state first.
            OnDoAction(SyncAction);
        }

        private async void OnSaveTest()
        {

            // Try Saving Test
            try
            {
                // Sends the remaining time split into hours, minutes and seconds, along with the
                // current question and the test guide.
                var result = await PracticeTestContext.SaveUserTestAsync(UserTest.UserTestId,
                    UserTest.RemainingTime.Hours, UserTest.RemainingTime.Minutes, UserTest.RemainingTime.Seconds,
                    UserTest.GetCurrentQuestionId(), 0, UserTest.PracticeTestTestGuide);

                // A null response counts as not saved.
                var saved = result != null && result.Success == 1;
                WaitCtrl.Visibility = Visibility.Collapsed;
                MessageContainer.DataContext = new SyncMessageItem
                {
                    IsSuccess = saved,
                    SubmessageText = _strThanks,
                    MessageText = saved ? _strSaveOk : _strSaveEr
                };
                MessageContainer.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                // On an exception the user sees an error dialog with code "953" and then a message
                // box with the exception text. The wait control stays visible.
                DialogFactory.CreateErrorDialog(
                        "Error",
                        e,
                        "953",
                        true
                        ).ShowDialog();
                MessageBox.Show(e.Message);
            }

        }

        private void OnSaveTestVt()
        {
            MessageBox.Show("This method is not suppose to be called: OnSaveTestVt");
        }

        #endregion
    }
}
