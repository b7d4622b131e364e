// TestGuideHelper and GMessageBoxPoints are compiled into this assembly (see PointsMismatchDialog.cs),
// so they shadow the copies in ObviVan.
#pragma warning disable CS0436

using System.Linq;
using System.Xml.Linq;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Presentation.Messages;
using Xunit;

namespace RALBETO.Tests.TestTaking
{
    /// <summary>
    /// The test guide (&lt;question id displayOrder current looked marked skipped answered obtained
    /// correct&gt;&lt;point id isCorrect lck/&gt;…) as the runners, Feedback and FinalList move through it
    /// and as ProjectTestRunner scores it.
    /// </summary>
    public class TestGuideHelperTests
    {
        /// <summary>
        /// Builds an unanswered question with every flag at "0" unless given. Its points are
        /// numbered 1 to points, each unlocked and not correct.
        /// </summary>
        private static XElement Question(int id, int order, int points, string current = "0", string looked = "0", string marked = "0")
        {
            return new XElement("question",
                new XAttribute("id", id), new XAttribute("displayOrder", order), new XAttribute("current", current),
                new XAttribute("looked", looked), new XAttribute("marked", marked), new XAttribute("skipped", "0"),
                new XAttribute("answered", "0"), new XAttribute("obtained", "0"), new XAttribute("correct", "0"),
                Enumerable.Range(1, points).Select(p => new XElement("point",
                    new XAttribute("id", p), new XAttribute("isCorrect", "0"), new XAttribute("lck", "0"))));
        }

        /// <summary>
        /// Single fails the test if the id is missing or repeated.
        /// </summary>
        private static XElement Q(XElement guide, int id)
        {
            return guide.Elements("question").Single(q => (int)q.Attribute("id") == id);
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so this resets the static validation-tool flag
        /// and the last dialog record before every test; both values outlive a single test.
        /// </summary>
        public TestGuideHelperTests()
        {
            ClientSettings.Instance.SetIsValidationTool(false);
            GMessageBoxPoints.LastShownFor = null;
        }

        [Fact]
        public void ProjectGradingScoresEveryPointAndMarksTheQuestionCorrect()
        {
            // ProjectTestRunner.DeployTest, then GradeAllQuestions with the script's object[] of bools.
            var guide = new XElement("test", Question(11, 2, 2), Question(10, 1, 3));
            var helper = new TestGuideHelper(ref guide);
            int current = 0;
            Assert.True(helper.IsProjectNavigable(ref current));
            Assert.Equal(10, current);

            // All three results are true: correct becomes 1; obtained, earnedPnts and possiblePnts
            // all become 3; answered becomes 1; and the question is no longer current.
            helper.ScoreQuestion(10, new object[] { true, true, true });
            // {true, false} is scored point by point: obtained is 1, isCorrect is 1 then 0, and
            // correct stays 0 because not every point passed.
            helper.ScoreQuestion(11, new object[] { true, false });

            var q10 = Q(guide, 10);
            Assert.Equal("1", (string)q10.Attribute("correct"));
            Assert.Equal("3", (string)q10.Attribute("obtained"));
            Assert.Equal("3", (string)q10.Attribute("earnedPnts"));
            Assert.Equal("3", (string)q10.Attribute("possiblePnts"));
            Assert.Equal("1", (string)q10.Attribute("answered"));
            Assert.Equal("0", (string)q10.Attribute("current"));
            var q11 = Q(guide, 11);
            Assert.Equal("0", (string)q11.Attribute("correct"));
            Assert.Equal("1", (string)q11.Attribute("obtained"));
            Assert.Equal(new[] { "1", "0" }, q11.Elements("point").Select(p => (string)p.Attribute("isCorrect")));
        }

        [Fact]
        public void FewerResultsThanPointsWarnsAndIsNotCorrect()
        {
            var guide = new XElement("test", Question(10, 1, 3));
            // Without ref the helper still edits this same XElement, so Q(guide, ...) sees its
            // changes.
            var helper = new TestGuideHelper(guide);

            // Two results for three points: the dialog records question 10, the two true results
            // still count (obtained 2), and the question is not correct.
            helper.ScoreQuestion(10, new object[] { true, true });

            Assert.Equal("10", GMessageBoxPoints.LastShownFor);
            var q = Q(guide, 10);
            Assert.Equal("2", (string)q.Attribute("obtained"));
            Assert.Equal("0", (string)q.Attribute("correct"));
        }

        [Fact]
        public void AFailedScriptScoresNothing()
        {
            // GradeSingleQuestion returns null when the script fails.
            var guide = new XElement("test", Question(10, 1, 2));
            var helper = new TestGuideHelper(guide);

            // A null result array scores no point and shows no dialog.
            helper.ScoreQuestion(10, null);

            var q = Q(guide, 10);
            Assert.Equal("0", (string)q.Attribute("correct"));
            Assert.Equal("0", (string)q.Attribute("earnedPnts"));
            Assert.Null(GMessageBoxPoints.LastShownFor);
        }

        [Fact]
        public void ALockedCorrectPointStaysCorrect()
        {
            var guide = new XElement("test", Question(10, 1, 2));
            // The first point is already correct and locked. The script then returns false for it
            // and the string "1" for the second point. The question still ends correct, so the
            // lock keeps the first point and "1" passes the second.
            var first = Q(guide, 10).Elements("point").First();
            first.SetAttributeValue("isCorrect", "1");
            first.SetAttributeValue("lck", "1");

            new TestGuideHelper(guide).ScoreQuestion(10, new object[] { false, "1" });

            Assert.Equal("1", (string)Q(guide, 10).Attribute("correct"));
        }

        [Fact]
        public void TheValidationToolRefusesToScoreMismatchedPoints()
        {
            // In the validation tool a mismatch throws instead of showing the dialog; the flag is
            // static, so finally turns it back off for the other tests.
            ClientSettings.Instance.SetIsValidationTool(true);
            try
            {
                var guide = new XElement("test", Question(10, 1, 3));
                Assert.ThrowsAny<System.Exception>(() => new TestGuideHelper(guide).ScoreQuestion(10, new object[] { true }));
                Assert.Null(GMessageBoxPoints.LastShownFor);
            }
            finally
            {
                ClientSettings.Instance.SetIsValidationTool(false);
            }
        }

        [Fact]
        public void SkipOrBackWithoutACurrentQuestionActsOnTheNextMarkedOne()
        {
            // The validation tool may leave a marked question without "current".
            var guide = new XElement("test",
                Question(10, 1, 1, looked: "1"), Question(11, 2, 1, marked: "1"), Question(12, 3, 1, marked: "1"));
            var helper = new TestGuideHelper(guide);

            // No question is current; Skip in NaviToSeeLater mode marks only the first marked
            // question, 11, as skipped.
            helper.SetNavigation(ENavigationAction.Skip, false, ENavigationMode.NaviToSeeLater);

            Assert.Equal("1", (string)Q(guide, 11).Attribute("skipped"));
            Assert.Equal("0", (string)Q(guide, 12).Attribute("skipped"));

            var backGuide = new XElement("test", Question(10, 1, 1, looked: "1"), Question(11, 2, 1, marked: "1"));

            // Backward likewise acts on marked question 11 and sets it answered.
            new TestGuideHelper(backGuide).SetNavigation(ENavigationAction.Backward, true, ENavigationMode.NaviToSeeLater);

            Assert.Equal("1", (string)Q(backGuide, 11).Attribute("answered"));
        }

        [Fact]
        public void BackWithoutACurrentQuestionChangesNothing()
        {
            var guide = new XElement("test", Question(10, 1, 1, looked: "1"), Question(11, 2, 1));

            // The same guide shape but with no marked question and no mode argument: no question
            // becomes answered.
            new TestGuideHelper(guide).SetNavigation(ENavigationAction.Backward, true);

            Assert.All(guide.Elements("question"), q => Assert.Equal("0", (string)q.Attribute("answered")));
        }

        [Fact]
        public void ForwardScoresTheCurrentQuestionAndLeavesIt()
        {
            var guide = new XElement("test", Question(10, 1, 2, current: "1"), Question(11, 2, 1));

            // Question 10 is current and both results pass its two points, so it becomes correct,
            // answered and no longer current.
            new TestGuideHelper(guide).SetNavigation(ENavigationAction.Forward, true, new object[] { true, true });

            var q = Q(guide, 10);
            Assert.Equal("1", (string)q.Attribute("correct"));
            Assert.Equal("1", (string)q.Attribute("answered"));
            Assert.Equal("0", (string)q.Attribute("current"));
        }

        [Fact]
        public void FinalListGoToReopensOnlyTheTickedQuestions()
        {
            // FinalList.GoToCmd: ResetQuestions, then the runner navigates the marked questions.
            var guide = new XElement("test",
                Question(10, 1, 1, looked: "1"), Question(11, 2, 1, looked: "1", current: "1"), Question(12, 3, 1, looked: "1"));
            var helper = new TestGuideHelper(ref guide);
            Assert.False(helper.IsNavigable()); // everything seen: Feedback goes on to FinalList

            // The ids are given as 12, 10. Afterwards no question is current, both are to be seen
            // later, and the see-later current is 10 even though it was listed second; 11 stays
            // looked.
            helper.ResetQuestions(new System.Collections.Generic.List<int> { 12, 10 });

            Assert.Equal(0, helper.CountItems(ENavigationCount.Current));
            Assert.Equal(2, helper.CountItems(ENavigationCount.ToSeeLater));
            Assert.True(helper.IsNavigable());
            Assert.Equal(10, helper.GetCurrentQuestionId(ENavigationMode.NaviToSeeLater));
            Assert.Equal("1", (string)Q(guide, 11).Attribute("looked"));
        }

        [Fact]
        public void ResumingAGuideWithoutACurrentQuestionKeepsTheAnswers()
        {
            // Loader.InitPracticeTestGuide on a saved guide whose first question was answered.
            var guide = new XElement("test", Question(10, 1, 1, looked: "1"), Question(11, 2, 1));
            // Stored as the string "1", like the guide's other attributes.
            Q(guide, 10).SetAttributeValue("answered", 1);
            var helper = new TestGuideHelper(ref guide);
            int outOfSync = 0;

            // No question is current, yet outOfSync stays 0 and the saved answer is kept.
            helper.CheckNavigation(ref outOfSync);

            Assert.Equal(0, outOfSync);
            Assert.Equal("1", (string)Q(guide, 10).Attribute("answered"));
        }
    }
}
