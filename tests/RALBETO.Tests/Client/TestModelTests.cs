/*
 * Checks three model pieces: TypeTest.FromServerType, which turns the server's type text into a
 * TypeTest and an ETestRunType; XTest.CreateRandomXmlTest, which shuffles a test guide; and
 * TestInProcess's id and display text. The Guide helper builds the XML guide that both random-test
 * tests use.
 */
using System.Linq;
using System.Xml.Linq;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using Xunit;

namespace RALBETO.Tests.Client
{
    /// <summary>
    /// The server's test type text (ConfirmTest.GetTestType and Loader.DetermineTestType share one
    /// mapping), the random guide of a new practice test and a test in process.
    /// </summary>
    public class TestModelTests
    {
        /// <summary>
        /// Each row pairs the server text with the run type, the TypeTest id and its label. "3" and
        /// null both fall to the mixed type with run type None.
        /// </summary>
        [Theory]
        [InlineData("1", ETestRunType.Question, 1L, "Live environment")]
        [InlineData("2", ETestRunType.SpreadSheet, 2L, "Simulation environment")]
        [InlineData("4", ETestRunType.ProjectBox, 4L, "Project environment")]
        [InlineData("6", ETestRunType.ProjectFile, 6L, "Project environment V2")]
        [InlineData("3", ETestRunType.None, 3L, "Mixed environment")]
        [InlineData(null, ETestRunType.None, 3L, "Mixed environment")]
        public void ServerTypeTextMapsToWhatLoaderBuilds(string text, ETestRunType runType, long typeId, string label)
        {
            TypeTest type;
            ETestRunType actual;
            // The results come back through two out parameters rather than a return value.
            TypeTest.FromServerType(text, out type, out actual);

            Assert.Equal(runType, actual);
            Assert.Equal(typeId, type.Id);
            Assert.Equal(label, type.Name);
        }

        /// <summary>
        /// Builds a "test" element with id 5 and count questions. Question i gets id 100+i,
        /// displayOrder i, current "1" only when i == 3, and one incorrect point. For example,
        /// Guide(5) gives ids 101 to 105, with 103 current.
        /// </summary>
        private static XElement Guide(int count)
        {
            return new XElement("test", new XAttribute("id", "5"),
                Enumerable.Range(1, count).Select(i => new XElement("question",
                    new XAttribute("id", 100 + i), new XAttribute("displayOrder", i),
                    new XAttribute("current", i == 3 ? "1" : "0"),
                    new XElement("point", new XAttribute("id", 1), new XAttribute("isCorrect", "0")))));
        }

        [Fact]
        public void RandomTestKeepsEveryQuestionAndNumbersTheNewOrder()
        {
            var guide = Guide(30);

            // false means this is not a trial, so the current flag is expected to stay on the
            // question that had it (checked below for id 103).
            var random = XTest.CreateRandomXmlTest(guide, false);

            var ids = random.Elements("question").Select(q => (int)q.Attribute("id")).ToList();
            Assert.Equal(Enumerable.Range(101, 30), ids.OrderBy(i => i));
            Assert.NotEqual(Enumerable.Range(101, 30), ids); // 1 in 30! to be in order by chance
            // After shuffling, displayOrder is renumbered 1 to 30 by position, so it does not
            // carry the old order.
            Assert.Equal(Enumerable.Range(1, 30), random.Elements("question").Select(q => (int)q.Attribute("displayOrder")));
            Assert.Equal("5", (string)random.Attribute("id"));
            Assert.Equal("1", (string)random.Elements("question").Single(q => (int)q.Attribute("id") == 103).Attribute("current"));
            // The server's guide is left as it was.
            Assert.Equal(Enumerable.Range(101, 30), guide.Elements("question").Select(q => (int)q.Attribute("id")));
        }

        [Fact]
        public void RandomTrialStartsAtItsFirstQuestion()
        {
            // For a trial, only the first question of the shuffled order is expected to be current
            // and every other flag is cleared, even though the guide marked its third question.
            var random = XTest.CreateRandomXmlTest(Guide(5), true);

            Assert.Equal(new[] { "1", "0", "0", "0", "0" }, random.Elements("question").Select(q => (string)q.Attribute("current")));
        }

        [Fact]
        public void ATestInProcessIsTheTestItWasMadeFor()
        {
            // Id is the second argument, and ToString gives "(first-second). name"; neither result
            // shows the last two arguments.
            var test = new TestInProcess(7, 42, "Word basics", "", "Word");

            Assert.Equal(42, test.Id);
            Assert.Equal("(7-42). Word basics", test.ToString());
        }
    }
}
