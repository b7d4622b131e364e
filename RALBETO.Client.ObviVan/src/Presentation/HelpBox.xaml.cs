/*
 * A small help window that shows a web help page for the current question. When it loads, it
 * places itself at the right edge of the work area, picks an accent colour from the current
 * question's Office app, and points its browser at a help address built from the question id and
 * the language prefix. Refresh loads the help again for whatever question is current at that
 * moment. On closing it tells the window named "QuestionTestRunnerWindow" through
 * HelpBoxWindowClosed, or logs an error when that window is not found.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using log4net;
using MahApps.Metro;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.Presentation
{
    public partial class HelpBox : WindowBase
    {
        private readonly ILog _logger;
        public HelpBox()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(QuestionList));
            InitializeComponent();

            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;

            // Placement runs in Loaded, when ActualWidth and ActualHeight are known; a 1920-wide
            // work area and a 400-wide window give Left 1505.
            Loaded += (o, e) =>
            {
                Left = SystemParameters.WorkArea.Width - ActualWidth - 15;
                // A ParentTop within 1.0 of zero puts the window at 100; otherwise it sits 25
                // above the bottom, so a 1040-high area and a 600-high window give Top 415.
                if (Math.Abs(ParentTop) < 1.0)
                {
                    Top = 100;
                    return;
                }

                Top = SystemParameters.WorkArea.Height - ActualHeight - 25;
            };
        }

        /// <summary>
        /// Only whether this value is near zero is used, to choose between the top and bottom
        /// placement.
        /// </summary>
        public double ParentTop { get; set; }
        private void HelpBoxWindow_OnClosing(object sender, CancelEventArgs e)
        {
            var qtr = Application.Current.GetWindow<QuestionTestRunner>("QuestionTestRunnerWindow");
            if (qtr != null)
                qtr.HelpBoxWindowClosed();
            else
            {
                _logger.LogE("HBX:9999 - Unable to locate QuestionTestRunner from QuestionListWindow.");
            }

        }
        private void HelpBoxWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            DetermineTheme();
            NavigateToHelp(UserTest.GetCurrentQuestionId());
        }
        private void HelpWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Runs after every page load and hides the page's scrollbars through the browser's
            // execScript.
            const string webdoc = @"document.body.style.overflow ='hidden'";
            HelpWebBrowser.InvokeScript("execScript", new[] { webdoc, "JavaScript" });
        }

        private void RefreshBrowserCmd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reads the current question id again, so the help follows the question the test is on
            // now.
            NavigateToHelp(UserTest.GetCurrentQuestionId());
            
        }

        private void DetermineTheme()
        {
            ThemeManager.DetectAppStyle(this);
            // The theme is looked up by the name in the settings; FirstOrDefault yields null when
            // no theme has that name.
            var theme = ThemeManager.AppThemes.FirstOrDefault(acc => acc.Name == ClientSettings.Instance.CurrentAppThemeName);

            // Word and WordA share the Word accent and Excel and ExcelSupported share the Excel
            // accent; any other app keeps the style from DetectAppStyle.
            switch (UserTest.GetCurrentQuestion().OfficeApp)
            {
                case EOfficeApp.Word:
                case EOfficeApp.WordA:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Word"), theme);
                    break;
                case EOfficeApp.Excel:
                case EOfficeApp.ExcelSupported:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Excel"), theme);
                    break;
                case EOfficeApp.PowerPoint:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "PowerPoint"), theme);
                    break;
                case EOfficeApp.Outlook:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Outlook"), theme);
                    break;
                case EOfficeApp.Access:
                    ThemeManager.ChangeAppStyle(this, ThemeManager.Accents.FirstOrDefault(acc => acc.Name == "Access"), theme);
                    break;

            }
        }

        private void NavigateToHelp(long id)
        {
            // The format string gets the question id as argument 0 and the language prefix as
            // argument 1.
            HelpWebBrowser.Source = new Uri(String.Format(ClientUri.Instance.UriTestHelpBrowser, id, ClientSettings.Instance.CurrentLanguagePrefix));
            HelpWebBrowser.Visibility = Visibility.Visible;
            // The id is padded to six digits, so 42 shows as "ID: 000042"; longer ids print in
            // full.
            QuestionIdLabel.Content = string.Format("ID: {0:000000}", id);
        }

    }
}
