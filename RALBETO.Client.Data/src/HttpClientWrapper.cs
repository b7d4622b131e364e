/*
 * A lazily created, process-wide HttpClient for the web API. On the first access to Instance it
 * takes the base address, timeout and a JSON-only Accept header from Settings.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace RALBETO.Client.Data
{
    public class HttpClientWrapper : HttpClient
    {
        #region Constructors

        /// <summary>
        /// The private constructor leaves Instance as the only way to obtain this client.
        /// </summary>
        private HttpClientWrapper() {}

        #endregion

        #region Singleton Instance

        private static readonly Lazy<HttpClientWrapper> Lazy =
            new Lazy<HttpClientWrapper>(
                () =>
                {
                    // Settings are read once here, so configuration changes after the first access
                    // have no effect on this client.
                    var instance = new HttpClientWrapper
                    {
                        BaseAddress = new Uri(Settings.WebApiBaseUri),
                        Timeout = TimeSpan.FromSeconds(Settings.WebApiRequestTimeout)
                    };
                    instance.DefaultRequestHeaders.Accept.Clear();
                    instance.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    return instance;
                });

        public static HttpClientWrapper Instance { get { return Lazy.Value; } }

        #endregion
    }
}
