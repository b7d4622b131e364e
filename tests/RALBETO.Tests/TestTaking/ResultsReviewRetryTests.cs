// TestGuideHelper and GMessageBoxPoints are compiled into this assembly (see PointsMismatchDialog.cs),
// so they shadow the copies in ObviVan.
#pragma warning disable CS0436

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using Xunit;

namespace RALBETO.Tests.TestTaking
{
    /// <summary>
    /// The UserTest rules behind the results page (Rate), Feedback's Retry and the review of a
    /// finished test (Results → ReviewQuestionList → SetReviewQuestions).
    /// </summary>
    public class ResultsReviewRetryTests
    {
        /// <summary>
        /// Builds an already answered question: obtained counts the "1" points, and correct is 1
        /// only if every point is "1". So ("1", "0", "1") gives obtained 2 and correct 0.
        /// </summary>
        private static XElement Question(int id, int order, params string[] points)
        {
            return new XElement("question",
                new XAttribute("id", id), new XAttribute("displayOrder", order), new XAttribute("current", "0"),
                new XAttribute("looked", "1"), new XAttribute("marked", "0"), new XAttribute("skipped", "0"),
                new XAttribute("answered", "1"), new XAttribute("obtained", points.Count(p => p == "1")),
                new XAttribute("correct", points.All(p => p == "1") ? "1" : "0"),
                points.Select((p, i) => new XElement("point", new XAttribute("id", i + 1), new XAttribute("isCorrect", p))));
        }

        /// <summary>
        /// Three questions with 3, 3 and 2 points, of which 3, 2 and 1 are correct, so 6 of 8 in
        /// all; this is attempt 1 of 3.
        /// </summary>
        private static UserTest Finished(long minScore = 600)
        {
            var test = new UserTest(77, "Word basics") { MinScore = minScore, MaxAttempt = 3, Attempt = 1 };
            test.SetGuide(new XElement("test",
                Question(10, 1, "1", "1", "1"), Question(11, 2, "1", "0", "1"), Question(12, 3, "0", "1")));
            test.AddQuestions(new List<IQuestion> { new Question(10, "A"), new Question(11, "B"), new Question(12, "C") });
            test.UpdateQuestions(new List<int> { 10, 11, 12 });
            return test;
        }

        [Theory]
        [InlineData(600, 750, 1)]   // 6 of 8 points reaches 600
        [InlineData(800, 750, 0)]
        public void ResultsScoreIsPerThousandAndPassesAtTheMinimum(long minScore, long points, int status)
        {
            var test = Finished(minScore);

            // Rate scores per thousand: 6 of 8 is 750, which gives status 1 against a minimum of
            // 600 and status 0 against 800.
            test.Rate();

            Assert.Equal(points, test.FinalScore.Points);
            Assert.Equal(minScore, test.FinalScore.MinPoints);
            Assert.Equal(status, test.FinalScore.Status);
        }

        [Fact]
        public void RetryReopensTheQuestionForTheRunner()
        {
            var test = Finished();

            // Question 11 has one wrong point. After the retry its guide entry is current and
            // unseen again with every point back to 0, and its entity has no earned points.
            test.RetryQuestion(11);

            var x = test.GetXQuestion(11);
            Assert.Equal("1", (string)x.Attribute("current"));
            Assert.Equal("0", (string)x.Attribute("looked"));
            Assert.Equal("0", (string)x.Attribute("answered"));
            Assert.All(x.Elements("point"), p => Assert.Equal("0", (string)p.Attribute("isCorrect")));
            var q = test.Questions.Single(i => i.Id == 11);
            Assert.Equal(0, q.EarnedPoints);
            Assert.False(q.Correct);
            // The retry also makes 11 the test's current question.
            Assert.Equal(11, test.GetCurrentQuestionId());
            Assert.True(new TestGuideHelper(test.PracticeTestTestGuide).IsNavigable()); // Feedback.OnGoNext opens the runner
        }

        [Fact]
        public void ReviewKeepsOnlyTheChosenQuestionsInTheChosenOrderAndCannotBeSaved()
        {
            var test = Finished();

            // The list order wins over the old displayOrder: 12 comes first and 10 second,
            // renumbered 1 and 2, and question 11 is dropped from both the guide and Questions.
            test.SetReviewQuestions(new List<long> { 12, 10 });

            Assert.Equal(new[] { 12, 10 }, test.PracticeTestTestGuide.Elements("question").Select(q => (int)q.Attribute("id")));
            Assert.Equal(new[] { 1, 2 }, test.PracticeTestTestGuide.Elements("question").Select(q => (int)q.Attribute("displayOrder")));
            Assert.Equal(new[] { 12, 10 }, test.Questions.Select(q => q.Id));
            Assert.Equal(2, test.NumberOfQuestions);
            Assert.True(test.ReviewModeOn);
            Assert.Equal(ETestMode.ModeReview, test.Mode);
            Assert.False(test.ValidateAttempts()); // Feedback, FinalList and QuestionList disable Save
            test.Rate();
            Assert.Equal(0, test.FinalScore.Points); // the review starts from unanswered questions
        }
    }
}
