/*
 * Drives the validation tool's repository from RepositoryFactory against the shared portal. It
 * covers tester sign-in, the lookup lists used to pick a question, question details and guides,
 * and script updates. Script updates change question 3 on the portal for the rest of the
 * collection's run.
 */
using System.Linq;
using System.Threading.Tasks;
using RALBETO.Client.Data;
using Xunit;

namespace RALBETO.Tests.Data
{
    /// <summary>
    /// The validation tool's service calls (IValidationToolRespository) as the client's Login,
    /// VToolQuestionsSelection, CodeEditor and Loader make them, against TestPortal.
    /// </summary>
    [Collection("Portal")]
    public class ValidationToolServiceTests
    {
        /// <summary>
        /// A refused sign-in still returns a tester object, with an empty EmailAddress. An unknown
        /// test id gives a test type of -1 instead of an error.
        /// </summary>
        [Fact]
        public async Task TesterSignIn_AndSelectionLists()
        {
            var repository = RepositoryFactory.Instance.CreateValidationToolRepository(null);

            var tester = await repository.AuthenticateTester("tess@testers.example", "Tess#VT4");
            var refused = await repository.AuthenticateTester("tess@testers.example", "nope");
            var cultures = (await repository.GetCultures()).ToList();
            var categories = (await repository.GetCategories()).ToList();
            var products = (await repository.GetProducts(1)).ToList();
            // The second argument of GetTests selects the mode: 1 lists project test 102
            // (Training), 2 lists test 100.
            var trainingTests = (await repository.GetTests(10, 1)).ToList();
            var testingTests = (await repository.GetTests(10, 2)).ToList();
            var projectType = await repository.GetTestTypeAsync(102);
            var unknownType = await repository.GetTestTypeAsync(999);
            var names = (await repository.GetQuestionNamesForTestAsync(100, "en-US")).ToList();

            Assert.True(tester.CanUpdate);
            Assert.Equal("Reyes", tester.LastName);
            Assert.Equal("", refused.EmailAddress);
            Assert.Equal("en-US", cultures.Single(c => c.Id == 1).Prefix);
            Assert.Equal(2013, categories.Single(c => c.Id == 1).Version);
            Assert.Equal(new[] { "Word", "Excel" }, products.Select(p => p.Name).ToArray());
            Assert.Equal(new[] { 102 }, trainingTests.Select(t => t.Id).ToArray());
            Assert.Equal("Word2013Project", trainingTests[0].TemplateFolder);
            Assert.Equal(new[] { 100 }, testingTests.Select(t => t.Id).ToArray());
            Assert.Equal(4, projectType);
            Assert.Equal(-1, unknownType);
            Assert.Equal(new[] { "Bold the title", "Replace a word" }, names.Select(n => n.Name).ToArray());
        }

        [Fact]
        public async Task QuestionInfo_RunTestAndQuestionsFromGuide()
        {
            var repository = RepositoryFactory.Instance.CreateValidationToolRepository(null);
            // The guide names only question 2. GetTestQuestionsFromGuide therefore yields one
            // question, and GetGuideFromUserTest returns one question element with id 2.
            const string guide = "<t><q id=\"2\" /></t>";

            var info = await repository.GetQuestionInfoAsync(2, 1);
            var run = await repository.RunTest(103, "en-US");
            var questions = (await repository.GetTestQuestionsFromGuide(100, "en-US", guide)).ToList();
            var testGuide = await repository.GetGuideFromUserTest(100, guide);

            Assert.Equal("Replace a word", info.Name);
            Assert.Equal(new[] { "letter.txt" }, info.Templates);
            Assert.Equal(new[] { "client" }, info.OrangeWords);
            Assert.Equal(new[] { "customer" }, info.BlueWords);
            Assert.Contains("MyOfficeApp.ActiveDocument", info.Script);
            Assert.Equal("6", (string)run.Element("test").Element("data").Attribute("type"));
            var question = questions.Single();
            Assert.Equal(2, question.Id);
            Assert.Equal(new[] { "order" }, question.GreenWords.ToArray());
            // XPoints comes back here as a string and is parsed, unlike the repository used for
            // student tests, where it is already XML.
            Assert.Equal(2, System.Xml.Linq.XElement.Parse(question.XPoints).Elements("i").Count());
            Assert.Equal("2", (string)testGuide.Elements("question").Single().Attribute("id"));
        }

        /// <summary>
        /// ValidateCanUpdateScripts is given the same string as Tess's sign-in password above. The
        /// live update, then a mirror update, both succeed. Question 3 still reports the live
        /// script afterwards, so the mirror update does not replace what GetQuestionInfoAsync
        /// returns. The refused update from a user without the right leaves it unchanged as well.
        /// </summary>
        [Fact]
        public async Task ScriptUpdate_LiveAndMirror_RefusedWithoutTheRight()
        {
            var repository = RepositoryFactory.Instance.CreateValidationToolRepository(null);
            const string live = "If Not CBool(Parameters(0)) Then\n    Return True\nEnd If\nReturn New Object() {True}";
            const string mirror = "Return New Object() {False}";

            var mayUpdate = await repository.ValidateCanUpdateScripts("Tess#VT4");
            var mayNotUpdate = await repository.ValidateCanUpdateScripts("Vic#VT4");
            var updated = await repository.UpdateScriptAsync(3, live, "Tess Reyes", "simplified");
            var mirrored = await repository.UpdateScriptMirrorAsync(3, mirror, "Tess Reyes", "mirror try");
            var refused = await repository.UpdateScriptAsync(3, "Return Nothing", "Victor Lund", "no right");
            var after = await repository.GetQuestionInfoAsync(3, 1);

            Assert.True(mayUpdate);
            Assert.False(mayNotUpdate);
            Assert.True(updated.Success);
            Assert.True(mirrored.Success);
            Assert.False(refused.Success);
            Assert.Equal(live, after.Script);
        }
    }
}
