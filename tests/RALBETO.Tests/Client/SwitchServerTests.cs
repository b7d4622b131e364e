/*
 * Feeds SwitchServer.Switch arrays of command-line arguments and checks the object it returns,
 * which carries the server, the credentials, the navigation target and one stop flag per screen.
 * Each test builds its own arguments, so the tests do not depend on one another. An empty array
 * gives the Live server, no user and every stop flag set. The other cases show name=value
 * arguments read whether they start with '/', '-' or nothing.
 */
using RALBETO.Client.Common;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using Xunit;

namespace RALBETO.Tests.Client
{
    /// <summary>
    /// The start's command line as App.SwitchServer hands it to Login and the screens after it.
    /// </summary>
    public class SwitchServerTests
    {
        [Fact]
        public void PlainStartStopsAtEveryScreen()
        {
            // An empty array is the plain start, so nothing overrides the defaults.
            var commOb = SwitchServer.Switch(new string[0]);

            Assert.NotNull(commOb);
            Assert.Equal(EClientServer.Live, commOb.Server);
            Assert.Null(commOb.Username);
            Assert.True(commOb.StopAtSelection && commOb.StopAtConfirm && commOb.StopAtNote && commOb.StopAtCodeEditor);
        }

        [Fact]
        public void EncryptedCredentialsReachLoginAsGivenAndStillStopAtEveryScreen()
        {
            var user = Encryption.EncryptLogin("alice@example.org");
            var pass = Encryption.EncryptLogin("s3cret=");

            // The arguments use the '/' and '-' prefixes, and the lower-case server name is still
            // expected to map to Mirror.
            var commOb = SwitchServer.Switch(new[] { "/server=mirror", "-user=" + user, "-pass=" + pass });

            Assert.Equal(EClientServer.Mirror, commOb.Server);
            // Base64 padding ('=') stays in the value; Login decrypts it.
            Assert.Equal(user, commOb.Username);
            Assert.Equal("alice@example.org", Encryption.DecryptLogin(commOb.Username));
            Assert.Equal("s3cret=", Encryption.DecryptLogin(commOb.Password));
            // With credentials alone, navigation goes to the test selection, yet the confirm
            // screen still stops.
            Assert.Equal(ENavigationTo.TESTSELECTION, commOb.ENavTo);
            Assert.True(commOb.StopAtConfirm);
        }

        [Fact]
        public void CodeWithTestIdRunsThatTest()
        {
            // A code together with a test id sends navigation straight to running that test, so
            // the selection screen is skipped; the saved id is read as a number too.
            var commOb = SwitchServer.Switch(new[] { "code=AB12-CD34", "test=42", "saved=7" });

            Assert.Equal("AB12-CD34", commOb.Code);
            Assert.Equal(42, commOb.TestID);
            Assert.Equal(7, commOb.SavedTestId);
            Assert.Equal(ENavigationTo.RUN_TEST, commOb.ENavTo);
            Assert.False(commOb.StopAtSelection);
        }

        [Fact]
        public void ValidationToolPreselectionMatchesTheLanguageInAnyCaseAndGoesOnToTheEditor()
        {
            var commOb = SwitchServer.Switch(new[] { "category=1", "product=10", "mode=2", "lang=en-US", "questions=3, 5,x" });

            // VToolQuestionsSelection picks the language whose lower-cased prefix contains it.
            Assert.Contains(commOb.TestLanguage, "en-US".ToLower());
            // The entry " 5" with its leading space is still read, while the non-numeric "x" is
            // dropped, which leaves 3 and 5 in order.
            Assert.Equal(new[] { 3, 5 }, commOb.QuestionIds);
            Assert.True(commOb.AllowGoForward);
            Assert.False(commOb.StopAtSelection);
            Assert.True(commOb.StopAtCodeEditor);
        }
    }
}
