/*
 * Shows the outcome of a finished test, either as score bars or as a web report, and decides where
 * the user goes next. On load, validation-tool and trial runs rate UserTest and hide the review
 * and details buttons. They also fill the required-versus-earned bars and still point the report
 * browser at a results page; other runs show only the browser grid. The report URI is built from
 * the user test id and the language prefix, with its own template for project simulations. The
 * Next command either reopens the code editor for the validation tool or clears the root window's
 * test and credential state before returning to SavedTest.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using RALBETO.Client.Common;
using RALBETO.Client.Common.AuxiliaryUtilities;
using Global = RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Dao;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Network;
using RALBETO.Client.ObviVan.BusinessLogic.Network.Service;
using RALBETO.Client.ObviVan.Controls;
using RALBETO.Client.ObviVan.PresentationVt;
using RALBETO.Client.Models;
using RALBETO.Client.Models.Abstraction;
using RALBETO.Client.Models.Attr;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;
using RALBETO.Client.ObviVan.Resources;
namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Interaction logic for Results.xaml
    /// </summary>
    public partial class Results : PageBase
    {
        #region Member Variables

        /// <summary>
        /// Logger for this page, written to by the details handler when opening the report fails.
        /// </summary>
        private log4net.ILog _logger;

        #endregion

        #region Constructors

        public Results()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(Results));
            InitializeComponent();
            FlowDirection = (FlowDirection)Global.ClientSettings.Instance.FlowDirection;
        }

        #endregion

        #region Event Handlers
        private void ReportWebBrowser_OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            // The browser is made visible only once a document has finished loading.
            ReportWebBrowser.Visibility = Visibility.Visible;
        }


        private void NextCmd_OnClick(object sender, RoutedEventArgs e)
        {
            if (Global.ClientSettings.Instance.IsValidationTool)
            {
                // A new CodeEditor window takes the current selection, user and communication
                // object; it is shown before the root window closes, so the application keeps an
                // open window.
                var window = new CodeEditor(new ValidationToolRespository(RootWnd.CommObject.UserProxyDataHandler.Proxy), true, ETestRunType.Test) { SelectedData = RootWnd.SelectedData, UserSigned = RootWnd.UserSigned, CommObject = RootWnd.CommObject };
                window.Show();
                RootWnd.Close();
            }
            else
            {
                // Clearing the tests, the trial flag and the communication login fields means the
                // SavedTest page starts from an empty session.
                RootWnd.UserTest = null;
                RootWnd.Test = null;
                RootWnd.IsTrialTest = false;
                RootWnd.CommObject.Username = string.Empty;
                RootWnd.CommObject.Password = string.Empty;
                RootWnd.CommObject.Code = string.Empty;
                RootWnd.CommObject.TestID = 0;
                RootWnd.RootFrame.Navigate(new SavedTest());
            }
        }

        private void ResultsPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            RootWnd.LogoImg.Visibility = Visibility.Hidden;
            RootWnd.TitleText.Visibility = Visibility.Visible;
            RootWnd.TitleText.Text = GlobalRsrc.titleResults;
            if (Global.ClientSettings.Instance.IsValidationTool || IsTrialTest)
            {
                // Rate runs before the bars are filled, because LoadBarChartsDataForTrial reads
                // FinalScore and returns early when it is null.
                UserTest.Rate();
                ReviewQuestionsCmd.IsEnabled = false;
                ReviewQuestionsCmd.Visibility = Visibility.Hidden;
                ViewDetailsCmd.IsEnabled = false;
                ViewDetailsCmd.Visibility = Visibility.Hidden;
                ChartsGrid.Visibility = Visibility.Visible;
                LoadBarChartsDataForTrial();
                OnNavigate();
            }
            else
            {
                ChartsGrid.Visibility = Visibility.Hidden;
                BrowserGrid.Visibility = Visibility.Visible;
                // Review is removed for project simulations, teacher toolbox runs and tests that
                // do not allow review; Collapsed, unlike Hidden, also frees the button's layout
                // space.
                if (UserTest.TestRunType == ETestRunType.ProjectSim || UserTest.TestRunType == ETestRunType.TeacherToolBox || !UserTest.ReviewQuestions)
                {
                    ReviewQuestionsCmd.Visibility = Visibility.Collapsed;
                }
                OnNavigate();
            }
        }

        private void ReviewQuestionsCmd_OnClick(object sender, RoutedEventArgs e)
        {
            if (UserTest.ReviewQuestions)
            {
                var win = new ReviewQuestionList { UserTest = UserTest, Owner = RootWnd };
                // ShowDialog returns null or false when cancelled; only an explicit true copies
                // the dialog's UserTest back and launches the review in place of the current
                // window.
                bool? res = win.ShowDialog();
                if (res != null && (bool)res)
                {
                    RootWnd.UserTest = win.UserTest;
                    RootWnd.LaunchReviewTest();
                    RootWnd.Close();
                }
            }
        }

        private void ViewDetailsCmd_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var id = UserTest.UserTestId;
                var username = Uri.EscapeDataString(RootWnd.UserSigned.Username ?? string.Empty);
                var password = Uri.EscapeDataString(RootWnd.UserSigned.Password ?? string.Empty);
                Process.Start(string.Format("{0}?cuid={1}&cpass={2}&ctrid={3}", Global.ClientUri.Instance.UriStudentReport, username, password, id));
            }
            catch (Exception exception)
            {
                // Failures are logged under code RST:9995-0 and shown in a modal error dialog
                // instead of propagating.
                _logger.LogE("RST:9995-0 " + GlobalRsrc.Results_ViewDetailsCmd_OnClick, exception);
                DialogFactory.CreateErrorDialog(GlobalRsrc.Results_ViewDetailsCmd_OnClick, exception, "RST:9995-0", true).ShowDialog();
            }
        }
        #endregion


        #region Private Method
        private void LoadBarChartsDataForTrial()
        {
            try
            {
                // Nothing is shown without a user test and a final score.
                if (UserTest == null || UserTest.FinalScore == null) return;

                LblTestName.Content = UserTest.Name;
                //--required FinalScore Section
                if (UserTest.FinalScore.MinPoints > 0)
                {
                    // Bar width is banded: up to 9 points gives 20, up to 135 gives 40, and larger
                    // values scale to MaxWidth per 1000 points; with MaxWidth 400, 500 points
                    // gives 200. Zero or negative values show "0" at width 20.
                    TxtRequired.Content = UserTest.FinalScore.MinPoints.ToString();
                    if (UserTest.FinalScore.MinPoints <= 9)
                    {
                        GrdRequired.Width = 20;
                    }
                    else if (UserTest.FinalScore.MinPoints <= 135)
                    {
                        GrdRequired.Width = 40;
                    }
                    else
                    {
                        GrdRequired.Width = (GrdRequired.MaxWidth * UserTest.FinalScore.MinPoints) / 1000;
                    }
                }
                else
                {
                    TxtRequired.Content = "0";
                    GrdRequired.Width = 20;
                }

                //--Your FinalScore Section
                if (UserTest.FinalScore.Points > 0)
                {
                    // The earned bar uses the same bands as the required bar.
                    TxtScore.Content = UserTest.FinalScore.Points.ToString();
                    if (UserTest.FinalScore.Points <= 9)
                    {
                        GrdScore.Width = 20;
                    }
                    else if (UserTest.FinalScore.Points <= 135)
                    {
                        GrdScore.Width = 40;
                    }
                    else
                    {
                        GrdScore.Width = GrdScore.MaxWidth * UserTest.FinalScore.Points / 1000;
                    }
                }
                else
                {
                    TxtScore.Content = "0";
                    GrdScore.Width = 20;

                }

                // Status 1 counts as passed and any other value as failed; the message text and
                // the earned bar share one colour for each outcome.
                LblMessage.Content = UserTest.FinalScore.Status == 1 ? GlobalRsrc.txtTestPassed : GlobalRsrc.txtTestFailed;
                if (UserTest.FinalScore.Status == 1)
                {
                    LblMessage.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#60A917") as System.Windows.Media.Brush;
                    GrdScore.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#60A917") as System.Windows.Media.Brush;
                }
                else
                {
                    LblMessage.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D53500") as System.Windows.Media.Brush;
                    GrdScore.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#D53500") as System.Windows.Media.Brush;
                }
            }
            catch (Exception exception)
            {
                // Errors are shown in a message box rather than propagating, so the page remains
                // in place.
                MessageBox.Show(exception.Message);
            }
        }



        private void OnNavigate()
        {
            // With no UserTest the id stays 0 and the run type is null, which selects the test
            // results template.
            long id = 0;
            if (UserTest != null)
            {
                id = UserTest.UserTestId;
            }
            var testRunType = UserTest?.TestRunType;
            var lang = Global.ClientSettings.Instance.CurrentLanguagePrefix;
            // Both templates receive the id as {0} and the language prefix as {1}; the Uri
            // constructor throws if the formatted text is not a valid URI.
            ReportWebBrowser.Source = testRunType == ETestRunType.ProjectSim ? new Uri(string.Format(Global.ClientUri.Instance.UriProjectResultsBrowser, id, lang)) : new Uri(string.Format(Global.ClientUri.Instance.UriTestResultsBrowser, id, lang));
        }


        private void OnPrint()
        {
            try
            {
                // Opens the same student report as the details button, but reports errors in a
                // message box instead of the log.
                var id = UserTest.UserTestId;
                var username = Uri.EscapeDataString(RootWnd.UserSigned.Username ?? string.Empty);
                var password = Uri.EscapeDataString(RootWnd.UserSigned.Password ?? string.Empty);
                Process.Start(string.Format("{0}?cuid={1}&cpass={2}&ctrid={3}", Global.ClientUri.Instance.UriStudentReport, username, password, id));
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        #endregion

    }
}
