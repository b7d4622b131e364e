using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RALBETO.Client.Data.Handlers
{
    /// <summary>
    /// Signs each request for the web API when UseAuthentication is on:
    /// "Authorization: amx {appId}:{signature}:{nonce}:{unix seconds}", the signature being the
    /// Base64 HMAC-SHA256, keyed with the secret, of appId + method + lower-case path and query +
    /// time stamp + nonce + Base64 MD5 of the body (empty without a body). App id and secret come
    /// from appSettings ApiAppId and ApiSecretKey.
    /// The inner handler is left unset until the first request, because HttpClientFactory.Create
    /// refuses a handler that already has one while a plain HttpClient needs one.
    /// </summary>
    public class HmacAuthenticationDelegatingHandler : DelegatingHandler
    {
        private readonly object _gate = new object();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            lock (_gate)
            {
                if (InnerHandler == null)
                {
                    InnerHandler = new HttpClientHandler();
                }
            }

            if (Settings.UseAuthentication)
            {
                var body = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync();
                var bodyHash = string.Empty;
                if (body.Length > 0)
                {
                    using (var md5 = MD5.Create())
                    {
                        bodyHash = Convert.ToBase64String(md5.ComputeHash(body));
                    }
                }

                var appId = Settings.ApiAppId ?? string.Empty;
                var timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                var nonce = Guid.NewGuid().ToString("N");
                var data = appId + request.Method.Method.ToUpperInvariant() + request.RequestUri.PathAndQuery.ToLowerInvariant() + timeStamp + nonce + bodyHash;
                using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Settings.ApiSecretKey ?? string.Empty)))
                {
                    var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
                    request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("amx", $"{appId}:{signature}:{nonce}:{timeStamp}");
                }
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
