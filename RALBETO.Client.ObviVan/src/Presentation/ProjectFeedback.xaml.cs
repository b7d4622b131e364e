/*
 * Shows a finished project test's score and a per-point breakdown, then sends the user on to
 * completion, saving or a retry. Page_Loaded sets the window title and the button states from the
 * client settings and the attempt check. It then calls BindProject, which computes the totals and
 * hands the questions to BindQuestions to fill _sectionCollection, the list SectionContainer
 * displays. Validation-tool runs list each question followed by one indented row per point. Other
 * runs read points from the UserTest.ProjectPoints XML and take each point's result from the
 * matching question XML. The command handlers only navigate the root frame or replace the root
 * window with a test runner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using Global = RALBETO.Client.Common.Global;
using RALBETO.Client.Common.LINQ.Helper;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Dao;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.PresentationVt;
using RALBETO.Client.Models;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.ObviVan.Presentation.VTEngine;
using RALBETO.Client.ObviVan.Presentation.ProjectBox;
using RALBETO.Client.Data.Helper;
using RALBETO.Client.Common.Ext;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.BusinessLogic.Exceptions;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Interaction logic for ProjectFeedback.xaml
    /// </summary>
    public partial class ProjectFeedback : PageBase
    {
        #region Member Variables

        /// <summary>
        /// Localized title, read once in the constructor and pushed to the root window's title text
        /// when the page loads.
        /// </summary>
        private readonly string _strTitle;

        /// <summary>
        /// Rows shown by SectionContainer; each BindQuestions call builds a fresh collection and
        /// re-binds it, so rows from an earlier call never linger.
        /// </summary>
        private ObservableCollection<SectionItem> _sectionCollection;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectFeedback()
        {
            // The manager is registered and the locale switched before the title is read, so the
            // title comes back in the client's configured culture.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
            ResourceManagerService.ChangeLocale(Global.ClientSettings.Instance.Culture);
            _strTitle = ResourceManagerService.GetResourceString("GlobalRsrc", "titleFeedback");

            InitializeComponent();
            FlowDirection = (FlowDirection)Global.ClientSettings.Instance.FlowDirection;
        }
        #endregion


        #region Event Handlers
        
        private void CompleteCmd_OnClick(object sender, RoutedEventArgs e)
        {

            OnGotoComplete();
        }

        private void RetryCmd_OnClick(object sender, RoutedEventArgs e)
        {
            OnRetry();
        }

        private void SaveCmd_OnClick(object sender, RoutedEventArgs e)
        {
            OnGotoSave();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            RootWnd.LogoImg.Visibility = Visibility.Hidden;
            RootWnd.TitleText.Visibility = Visibility.Visible;
            RootWnd.TitleText.Text = _strTitle;

            // The validation tool hides both Save and Retry; otherwise Save stays visible but is
            // disabled when UserTest.ValidateAttempts returns false.
            if (Global.ClientSettings.Instance.IsValidationTool)
            {
                SaveCmd.IsEnabled = false;
                SaveCmd.Visibility = Visibility.Hidden;
                RetryCmd.IsEnabled = false;
                RetryCmd.Visibility = Visibility.Hidden;
            }
            else if (!UserTest.ValidateAttempts())
            {
                SaveCmd.IsEnabled = false;
            }
            // Binding runs after the button states are set and reads UserTest, so the page must
            // already hold its test when it loads.
            BindProject();
        }

        private void pageConfirmTest_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Methods

        private void BindProject()
        {
            // Totals are summed over every question; for example 15 earned of 20 possible gives
            // 75.0, shown as "75%" and "15/20".
            var possiblePoints = UserTest.Questions.Sum(q => q.PossiblePoints);
            var earnedPoints = UserTest.Questions.Sum(q => q.EarnedPoints);
            var score = 0.0;

            // With nothing earned the division is skipped and the score stays 0, so a test worth
            // zero points is not divided by zero in that case.
            if (earnedPoints > 0)
            {
                score = ((double)earnedPoints / possiblePoints) * 100;
            }

            TestTitleText.Content = UserTest.Name;
            TestScorePercent.Content = String.Format("{0:##0}%", score);
            TestScoreTotals.Content = string.Format("{0}/{1}", earnedPoints, possiblePoints);
          
            BindQuestions(UserTest.Questions);

        }

        private void BindQuestions(List<IQuestion> questions)
        {
            if (Global.ClientSettings.Instance.IsValidationTool)
            {
                if (questions == null)
                    return;

                _sectionCollection = new ObservableCollection<SectionItem>();
                SectionContainer.ItemsSource = _sectionCollection;
                foreach (var q in questions)
                {
                    SectionItem newSection = new SectionItem(q.NavId, q.Name, q.PossiblePoints, q.EarnedPoints, q.PointsList, false, true);
                    // Inserting at Count appends, so rows keep the order of the question list.
                    _sectionCollection.Insert(_sectionCollection.Count == 0 ? 0 : _sectionCollection.Count, newSection);
                    if (q.PointsList.Count > 0)
                    {
                        // Point rows are numbered from 0 within each question, and each is worth 1
                        // and earns 1 or 0 from its flag; the fixed id 999, the leading spaces and
                        // the sub-row flag set them apart from the question rows.
                        var pointNum = 0;
                        foreach (var pnt in q.PointsList)
                        {
                            var pointName = string.Format("        Point ({0}) ", pointNum);
                            var pointsEarned = pnt ? 1 : 0;
                            SectionItem newSubSection = new SectionItem(999, pointName, 1, pointsEarned, new List<bool> { pnt }, true, true);
                            _sectionCollection.Insert(_sectionCollection.Count == 0 ? 0 : _sectionCollection.Count, newSubSection);
                            pointNum++;
                        }
                    }
                }
            }
            else
            {
                // The null-conditional makes a null list yield null here, and the check on the
                // next line returns before the loop uses it.
                var sortedQuestions = questions?.OrderBy(q => q.NavId).ToArray();
                if (questions == null)
                    return;

                _sectionCollection = new ObservableCollection<SectionItem>();
                SectionContainer.ItemsSource = _sectionCollection;
                // Row numbers run from 1 across all questions, because the counter is set once
                // outside the loop; two questions with three points each give rows 1 to 6.
                var projPointNum = 1;
                foreach (var ques in sortedQuestions)
                {
                    // Picks the "p" elements whose QuesId attribute equals this question's Id as
                    // text; an element missing QuesId throws a NullReferenceException.
                    foreach (var pnt in UserTest.ProjectPoints.Elements("p").Where(ee => ee.Attribute("QuesId").Value == Convert.ToString(ques.Id)).ToList())
                    {
                        var pntId = pnt.Attribute("PntId").Value;

                        // points stays "0" when the question XML is missing; otherwise
                        // SingleOrDefault yields null when no child has the matching id, which
                        // Convert.ToInt32 turns into 0, and throws when more than one child
                        // matches.
                        var points = "0";
                        XElement xq = UserTest.GetXQuestion(ques.Id);
                        if (xq != null)
                        {
                            points = xq.Elements().Where(elem => elem.Attribute("id").Value == pntId).Select(elem => elem.Attribute("isCorrect").Value).SingleOrDefault();
                        }

                        // Each row is worth 1 point and earns the parsed isCorrect value, so
                        // isCorrect must hold integer text.
                        SectionItem newSection = new SectionItem(projPointNum, pnt.Attribute("Pnt").Value, 1, Convert.ToInt32(points));
                        projPointNum++;
                        _sectionCollection.Insert(_sectionCollection.Count == 0 ? 0 : _sectionCollection.Count, newSection);
                    }

                }
            }
        }


        private void OnGotoComplete()
        {
            // The validation tool hands this page's tests to the root window and shows Results;
            // all other runs go to SaveComplete in Complete mode.
            if (Global.ClientSettings.Instance.IsValidationTool)
            {
                var results = new Results();
                RootWnd.UserTest = UserTest;
                RootWnd.Test = Test;
                RootWnd.RootFrame.Navigate(results);
            }
            else
            {
                RootWnd.RootFrame.Navigate(new SaveComplete { SyncAction = ESyncAction.Complete });
            }
        }

        private void OnGotoSave()
        {
            RootWnd.RootFrame.Navigate(new SaveComplete {SyncAction = ESyncAction.Save});
        }

        private void OnRetry()
        {
            try
            {
                // The runner gets the same user, test, user test and communication object, so the
                // retry continues the same session; it is shown before the root window closes.
                var runner = new ProjectTestRunner
                {
                    UserSigned = RootWnd.UserSigned, Test = Test, UserTest = UserTest,
                    CommObject = RootWnd.CommObject
                };
                runner.Show();
                RootWnd.Close();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        #endregion

    }
}
