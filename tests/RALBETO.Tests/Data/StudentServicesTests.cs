/*
 * Runs the client's student-side repositories from RepositoryFactory against the portal started by
 * the "Portal" collection fixture, which has already pointed WebApiBaseUri, DocumentServerBaseUrl
 * and WebSiteBaseUri at it. Each test builds its own repositories, but they all share one portal,
 * so data written by one test stays there for the others. For that reason the statistics check
 * compares against a live code count rather than a fixed number. Some tests also fetch pages with
 * a plain HttpClient. The addresses come from ClientUri or Settings, so they check what the client
 * would open in a browser view.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Entities;
using Xunit;
using ClientUserTest = RALBETO.Client.ObviVan.BusinessLogic.Models.UserTest;

namespace RALBETO.Tests.Data
{
    /// <summary>
    /// The student jobs of the data library through RepositoryFactory (proxy null, as the client passes it without a
    /// proxy) against TestPortal. The client passes ClientSettings.CurrentLanguagePrefix / Language as
    /// the language; that getter needs WPF, which Mono lacks, so its default "en-US" is passed here.
    /// </summary>
    [Collection("Portal")]
    public class StudentServicesTests
    {
        /// <summary>
        /// A wrong password still gives a filled response rather than null: Success 0, the server's
        /// message, and a Data object whose Id is 0 and whose Guid is empty.
        /// </summary>
        [Fact]
        public async Task SignIn_AcceptsStudentAndRefusesWrongPasswordWithServerMessage()
        {
            var repository = RepositoryFactory.Instance.CreateAuthenticationRepository(null);

            var signedIn = await repository.AuthenticateStudent("alice", "Alice#2024", "127.0.0.1", "4.0.0.0", "en-US");
            var refused = await repository.AuthenticateStudent("alice", "alice", "127.0.0.1", "4.0.0.0", "en-US");

            Assert.Equal(1, signedIn.Message.Success);
            Assert.Equal(1001, signedIn.Data.Id);
            Assert.Equal("Walker", signedIn.Data.LastName);
            Assert.EndsWith("-1001", signedIn.Data.Guid);
            Assert.Equal(0, refused.Message.Success);
            Assert.Equal("The user name or password is not correct.", refused.Message.MessageSuccess);
            Assert.Equal(0, refused.Data.Id);
            Assert.Equal("", refused.Data.Guid);
        }

        /// <summary>
        /// ProxyFactory is called with the proxy switched off and an empty address and port 0; the
        /// repository built with the result must still reach the loopback portal.
        /// </summary>
        [Fact]
        public async Task SignIn_WithTheProxySwitchedOffAndNoAddressGoesDirect()
        {
            var proxy = ProxyFactory.GetWebProxy(false, "", 0, false, "", "", "");
            var repository = RepositoryFactory.Instance.CreateAuthenticationRepository(proxy);

            var signedIn = await repository.AuthenticateStudent("alice", "Alice#2024", "127.0.0.1", "4.0.0.0", "en-US");

            Assert.Equal(1001, signedIn.Data.Id);
        }

        /// <summary>
        /// The order of the calls matters. ValidateAccessCode for the good code runs before
        /// GetActivatedCodes(1002), so Bruno's list is expected to hold codeId 8. GetPracticeTests
        /// is then asked for that same code 8.
        /// </summary>
        [Fact]
        public async Task AccessCodes_ListValidateAndPracticeTests()
        {
            var repository = RepositoryFactory.Instance.CreateAccessCodeRepository(null);

            var alice = await repository.GetActivatedCodes(1001);
            // An unknown code is not a transport failure: Success stays 1 and the outcome is
            // carried in the msgId attribute, #VC001 here against #VC000 for the good code.
            var unknown = await repository.ValidateAccessCode(1002, "NO-SUCH-CODE", "en-US");
            // The code contains a space, '=' and '&', and the portal must still match it and
            // return codeId 8.
            var good = await repository.ValidateAccessCode(1002, "EXCEL 2013=X&Y", "en-US");
            var bruno = await repository.GetActivatedCodes(1002);
            var tests = await repository.GetPracticeTests(1002, 8, "en-US");

            Assert.Equal(1, alice.Message.Success);
            Assert.Equal("WORD-2013-AB", (string)alice.Data.Elements("code").Single(c => (string)c.Element("codeId") == "7").Element("code"));
            Assert.Equal(1, unknown.Message.Success);
            Assert.Equal("#VC001", (string)unknown.Data.Element("data").Attribute("msgId"));
            Assert.Equal("#VC000", (string)good.Data.Element("data").Attribute("msgId"));
            Assert.Equal("8", (string)good.Data.Element("data").Attribute("codeId"));
            Assert.Contains(bruno.Data.Elements("code"), c => (string)c.Element("codeId") == "8");
            Assert.Equal(1, tests.Message.Success);
            // Each Test element is reduced to "testId mode", so the expected pair means test 101
            // in Training and test 103 in Testing.
            Assert.Equal(new[] { "101 Training", "103 Testing" }, tests.Data.Descendants("Test").Select(t => (string)t.Attribute("testId") + " " + (string)t.Attribute("mode")).ToArray());
            Assert.Equal("Excel", (string)tests.Data.Descendants("Products").Elements().Single().Attribute("product"));
        }

        /// <summary>
        /// The trial guide must be fetched before the questions, because
        /// GetQuestionsFromTrialTestAsync takes the guide's data as its third argument.
        /// </summary>
        [Fact]
        public async Task TrialTest_RunQuestionsAndGuide()
        {
            var repository = RepositoryFactory.Instance.CreatePracticeTestRepository(null);

            var trials = await repository.GetTrialTestsAsync("en-US");
            var run = await repository.RunTrialTestAsync(100, "en-US");
            var guide = await repository.GetXmlGuideFromTrialTestAsync(100);
            var questions = await repository.GetQuestionsFromTrialTestAsync(100, "en-US", guide.Data);

            // The client runs question tests only as trials.
            Assert.Equal(new[] { "100" }, trials.Data.Descendants("Test").Select(t => (string)t.Attribute("testId")).Distinct().ToArray());
            var data = run.Data.Element("test").Element("data");
            Assert.Equal("1", (string)data.Attribute("type"));
            // TestSelection gives a trial 0:03:00, and the runner counts down what the run replies.
            Assert.Equal("0:3:0", $"{data.Attribute("hrs").Value}:{data.Attribute("min").Value}:{data.Attribute("sec").Value}");
            Assert.Equal("100", (string)guide.Data.Attribute("id"));
            // The guide's first question has one point and its second has two; the second
            // question's XPoints is likewise expected to hold two i elements.
            Assert.Equal(new[] { 1, 2 }, guide.Data.Elements("question").Select(q => q.Elements("point").Count()).ToArray());
            var question = questions.Data[1];
            Assert.Equal(new[] { "customer" }, question.BlueWords.ToArray());
            Assert.Equal(new[] { "client" }, question.OrangeWords.ToArray());
            Assert.Equal(2, question.XPoints.Elements("i").Count());
        }

        /// <summary>
        /// A full test run, read back at each step. RunNewTestAsync(user 1001, test 100, code 7)
        /// returns a userTestId in the Result element, and every later call is keyed on it. The
        /// guide is changed locally (answered = 1 on its first question), saved and completed. Its
        /// stored copy is then expected to show that change.
        /// </summary>
        [Fact]
        public async Task NewTest_RunSaveCompleteAndReadBack()
        {
            var repository = RepositoryFactory.Instance.CreatePracticeTestRepository(null);

            var run = await repository.RunNewTestAsync(1001, 100, 7, "en-US", false);
            var userTestId = (long)run.Data.Element("Result").Attribute("userTestId");
            var questions = await repository.GetQuestionsFromTestTakenAsync(userTestId, "en-US");
            var note = await repository.GetNoteAsync(100, "en-US");
            // Test 100 has a note; test 101 has none. That case is still Success 1, with Data null
            // rather than an empty element.
            var noNote = await repository.GetNoteAsync(101, "en-US");
            var guide = (await repository.GetXmlGuideFromUserTestAsync(userTestId)).Data;
            guide.Elements("question").First().SetAttributeValue("answered", 1);
            // The assertions below read min "12" and current "2" from the saved data, so the third
            // and fifth numbers passed here come back as the saved minutes and current question.
            var saved = await repository.SaveUserTestAsync(userTestId, 0, 12, 30, 2, 0, guide);
            var savedData = await repository.GetSavedTestDataAsync(userTestId, "en-US");
            var savedTests = await repository.GetSavedTestsAsync(1001, "en-US");
            // Completion overwrites the saved time: Min 5 here replaces the 12 saved before, so
            // completedData reports min "5". The test also drops out of the saved-tests list.
            var completed = await repository.CompleteUserTestAsync(new UserTest
            {
                UserTestId = userTestId, Hrs = 0, Min = 5, Sec = 1, CurrentQuestionId = 2, StatusScore = 1, Score = 85, Guide = guide
            });
            var savedAfterComplete = await repository.GetSavedTestsAsync(1001, "en-US");
            var completedData = await repository.GetSavedTestDataAsync(userTestId, "en-US");
            var storedGuide = await repository.GetXmlGuideFromUserTestAsync(userTestId);
            string results;
            // UriTestResultsBrowser is filled with the userTestId and language; the page is
            // expected to show Score 85 and a row for "Bold the title" scoring 0 / 1.
            using (var client = new HttpClient())
                results = await client.GetStringAsync(string.Format(ClientUri.Instance.UriTestResultsBrowser, userTestId, "en-US"));
            // Saving after completion is refused, with Success 0.
            var saveAfterComplete = await repository.SaveUserTestAsync(userTestId, 0, 1, 0, 1, 0, guide);

            Assert.Equal(1, run.Message.Success);
            Assert.Equal("Word 2013 Basics", (string)run.Data.Element("test").Element("data").Attribute("testName"));
            Assert.Equal(new[] { "Quarterly Report" }, questions.Data[0].RedWords.ToArray());
            Assert.Equal(new[] { "customer" }, questions.Data[1].BlueWords.ToArray());
            Assert.Equal(new[] { "client" }, questions.Data[1].OrangeWords.ToArray());
            Assert.Equal(new[] { "order" }, questions.Data[1].GreenWords.ToArray());
            Assert.Equal("Save your work before each question.", (string)note.Data.Element("note").Attribute("Text"));
            Assert.Equal(1, noNote.Message.Success);
            Assert.Null(noNote.Data);
            Assert.Equal(1, saved.Success);
            Assert.Equal("12", (string)savedData.Data.Element("data").Attribute("min"));
            Assert.Equal("2", (string)savedData.Data.Element("data").Attribute("current"));
            Assert.Equal(1, completed.Success);
            var listed = savedTests.Data.Elements("test").Single(t => (long)t.Element("testResultId") == userTestId);
            Assert.Equal("Word 2013 Basics", (string)listed.Element("testName"));
            Assert.DoesNotContain(savedAfterComplete.Data.Elements("test"), t => (long)t.Element("testResultId") == userTestId);
            Assert.Contains("Score: 85 pts. Pass mark: 700 pts. Passed", results);
            Assert.Contains("<td>Bold the title</td><td>0 / 1</td>", results);
            Assert.Equal("5", (string)completedData.Data.Element("data").Attribute("min"));
            Assert.Equal("1", (string)storedGuide.Data.Elements("question").First().Attribute("answered"));
            Assert.Equal(0, saveAfterComplete.Success);
        }

        /// <summary>
        /// Test 102 is a project run, and the parts the client reads from the reply are each
        /// checked: the sample documents (through the client model's AddSampleDocs and Resources),
        /// the project points, and the attempt count. The instructions page is also fetched with
        /// UriProjectInstructions.
        /// </summary>
        [Fact]
        public async Task ProjectRun_TrainingWithTheDocumentsPointsAndTaskListTheClientReads()
        {
            var run = await RepositoryFactory.Instance.CreatePracticeTestRepository(null).RunNewTestAsync(1001, 102, 7, "en-US", false);
            var data = run.Data.Element("test").Element("data");
            var code = (await RepositoryFactory.Instance.CreateAccessCodeRepository(null).GetActivatedCodes(1001)).Data.Elements("code").Single(c => (string)c.Element("codeId") == "7");
            var userTest = new ClientUserTest();
            userTest.AddSampleDocs(data.Element("sampleDocs").Element("sampledocs"));
            string tasks;
            using (var client = new HttpClient())
                tasks = await client.GetStringAsync(string.Format(ClientUri.Instance.UriProjectInstructions, 102, "en-US"));

            Assert.Equal("1", (string)data.Attribute("mode")); // Training
            Assert.Equal(new[] { "brochure.txt" }, userTest.Resources.Select(r => r.Resource).ToArray());
            Assert.Equal(new[] { "4 1 Apply the Heading 1 style to the first line.", "4 2 Set the page orientation to Landscape." },
                data.Element("prjPoints").Element("points").Elements("p").Select(p => $"{p.Attribute("QuesId").Value} {p.Attribute("PntId").Value} {p.Attribute("Pnt").Value}").ToArray());
            // ValidateAttempts compares the two: both count the runs on the access code.
            Assert.Equal((string)code.Element("userCodeUsed"), (string)data.Attribute("attempt"));
            Assert.Contains("<input type=\"checkbox\" id=\"t4-2\" onclick=\"store()\">", tasks);
            Assert.Contains("window.external.GetSavedValues()", tasks);
        }

        [Fact]
        public async Task Ralbeto_SampleDocumentsStatisticsUpdateFeedbackAndGeoIp()
        {
            var repository = RepositoryFactory.Instance.CreateRalbetoRepository(null);

            var testDocs = await repository.GetSampleDocumentsForTestAsync(100, "en-US");
            var questionDocs = await repository.GetSampleDocumentsForQuestionAsync(3, "en-US");
            string document;
            using (var client = new HttpClient())
            {
                document = await client.GetStringAsync(Settings.DocumentServerBaseUrl + "en-US/" + testDocs[1].FilePath);
            }
            var codes = await RepositoryFactory.Instance.CreateAccessCodeRepository(null).GetActivatedCodes(1002);
            var statistics = await repository.GetStatisticsAsync(1002, "en-US");
            // A client reporting 4000 is offered an update element with Version 4.1.0.0. With 4100
            // in the same key, the reply has no u element.
            var update = await repository.SearchUpdateAsync("GMX4*LIVE*4000*01012024*en-US", "4000");
            var current = await repository.SearchUpdateAsync("GMX4*LIVE*4100*01012024*en-US", "4100");
            var categories = await repository.GetUserFeedbackCategoriesAsync();
            var ip = await RepositoryFactory.Instance.CreateGeoIpRepository(null).GetGeoIp();

            Assert.Equal(new[] { "Word2013Basics/report.txt", "Word2013Basics/letter.txt" }, testDocs.Select(d => d.FilePath).ToArray());
            Assert.Equal("Excel2013Formulas/sales.csv", questionDocs.Single().FilePath);
            Assert.StartsWith("Dear customer,", document);
            Assert.Equal("0", (string)statistics.Data.Element("c").Attribute("tests"));
            // The codes count is compared with a live GetActivatedCodes call, since other tests on
            // the shared portal can add codes for user 1002.
            Assert.Equal(codes.Data.Elements("code").Count().ToString(), (string)statistics.Data.Element("c").Attribute("codes"));
            Assert.Equal("4.1.0.0", (string)update.Data.Element("u").Attribute("Version"));
            Assert.Null(current.Data.Element("u"));
            Assert.Contains("Technical problem", categories);
            Assert.Equal("127.0.0.1", ip);
        }
    }
}
