using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Lets the user pick questions of a finished test to review. On confirm, UserTest is set up
    /// for the review (SetReviewQuestions) and the dialog returns true.
    /// </summary>
    public partial class ReviewQuestionList
    {
        public ReviewQuestionList()
        {
            InitializeComponent();
        }

        private void ReviewQuestionList_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (UserTest?.Questions == null)
                return;

            QuestionsList.ItemsSource = UserTest.Questions
                .OrderBy(q => q.NavId)
                .Select(q => new QuestionItem
                {
                    Id = q.Id,
                    QuestionName = string.Format("({0:000000}) {1}", q.Id, q.Name),
                    Number = q.NavId
                }).ToList();
        }

        private void QuestionsList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReviewCmd.IsEnabled = QuestionsList.SelectedItems.Count > 0;
        }

        private void ReviewCmd_OnClick(object sender, RoutedEventArgs e)
        {
            // Kept in list order, which is the order the review runs in.
            var ids = QuestionsList.Items.Cast<QuestionItem>()
                .Where(q => QuestionsList.SelectedItems.Contains(q))
                .Select(q => (long)q.Id).ToList();

            UserTest.SetReviewQuestions(ids);
            DialogResult = true;
        }
    }
}
