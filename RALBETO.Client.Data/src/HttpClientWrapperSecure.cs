/*
 * A lazily created, process-wide web API client that works like HttpClientWrapper. The difference
 * is that every request passes through HmacAuthenticationDelegatingHandler, which is handed to the
 * HttpClient base constructor as its handler.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using RALBETO.Client.Data.Handlers;

namespace RALBETO.Client.Data
{
    public class HttpClientWrapperSecure : HttpClient
    {
        #region Constructors

        /// <summary>
        /// The handler passed in becomes the whole pipeline that this client sends through.
        /// </summary>
        private HttpClientWrapperSecure(HttpMessageHandler handler) : base(handler) { }

        #endregion

        #region Singleton Instance

        private static readonly Lazy<HttpClientWrapperSecure> Lazy =
            new Lazy<HttpClientWrapperSecure>(
                () =>
                {
                    // Base address and timeout come from Settings only once, on the first access
                    // to Instance.
                    var instance = new HttpClientWrapperSecure(new HmacAuthenticationDelegatingHandler())
                    {
                        BaseAddress = new Uri(Settings.WebApiBaseUri),
                        Timeout = TimeSpan.FromSeconds(Settings.WebApiRequestTimeout)
                    };

                    instance.DefaultRequestHeaders.Accept.Clear();
                    instance.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));                    
                    return instance;
                });

        public static HttpClientWrapperSecure Instance { get { return Lazy.Value; } }

        #endregion
    }
}
