/*
 * Checks that signed requests reach a portal that verifies signatures only when the client holds
 * the same secret. A second portal is started through the shared fixture with a secret, and the
 * appSettings are switched to it with authentication on. The key is then changed to show a
 * refusal. The finally block points the client back at the fixture's unsigned portal so that later
 * tests in the "Portal" collection are unaffected.
 */
using System.Threading.Tasks;
using RALBETO.Client.Data;
using Xunit;

namespace RALBETO.Tests.Data
{
    /// <summary>
    /// UseAuthentication true: requests go through HttpClientWrapperSecure and
    /// HmacAuthenticationDelegatingHandler, and a TestPortal started with --secret checks them.
    /// </summary>
    [Collection("Portal")]
    public class SignedRequestTests
    {
        private readonly PortalFixture _portal;

        public SignedRequestTests(PortalFixture portal)
        {
            _portal = portal;
        }

        [Fact]
        public async Task SignedRequests_AcceptedWithTheSameSecret_RefusedWithAnother()
        {
            // Start adds this process to the fixture's list, so Dispose stops it along with the
            // first portal when the collection ends.
            var securePortal = _portal.Start("s3cret-4");
            try
            {
                PortalFixture.SetSetting("WebApiBaseUri", securePortal + "api/");
                PortalFixture.SetSetting("UseAuthentication", "true");
                PortalFixture.SetSetting("ApiSecretKey", "s3cret-4");
                var authentication = RepositoryFactory.Instance.CreateAuthenticationRepository(null);
                var ralbeto = RepositoryFactory.Instance.CreateRalbetoRepository(null);

                var signedIn = await authentication.AuthenticateStudent("bruno", "Bruno#2024", "127.0.0.1", "4.0.0.0", "en-US");
                var categories = await ralbeto.GetUserFeedbackCategoriesAsync();
                // The same repository object is reused after the key changes, and with the other
                // key the categories call is expected to give null.
                PortalFixture.SetSetting("ApiSecretKey", "another");
                var refused = await ralbeto.GetUserFeedbackCategoriesAsync();

                Assert.Equal(1002, signedIn.Data.Id);
                Assert.Equal(4, categories.Count);
                Assert.Null(refused);
            }
            finally
            {
                // ApiSecretKey is left at its last value; only the two settings that route and
                // sign requests are put back.
                PortalFixture.SetSetting("UseAuthentication", "false");
                PortalFixture.SetSetting("WebApiBaseUri", _portal.BaseUri + "api/");
            }
        }
    }
}
