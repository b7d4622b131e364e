/*
 * Hands out web API clients, optionally routed through a WebProxy. One is a plain client and one
 * sends every request through HmacAuthenticationDelegatingHandler. The HttpClient and
 * SecureHttpClient properties return the client built by GetHttpClientProxy or
 * GetSecureHttpClientProxy, and fall back to the HttpClientWrapper or HttpClientWrapperSecure
 * singletons until that method has run. Each Get method builds its client on the first call or
 * when reset is true. It applies the base address, timeout and JSON Accept header from Settings,
 * then stores the client for later calls.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using RALBETO.Client.Data.Handlers;

namespace RALBETO.Client.Data
{
    public class HttpClientWithProxyWrapper
    {
        #region Attributes

        private HttpClient _client;
        /// <summary>
        /// Set once the plain client is built. After that, calls without reset return the stored
        /// client and ignore their proxy argument.
        /// </summary>
        private bool _hasSetClientProxy;
        private bool _hasSetSecureClientProxy;
        private HttpClient _secureClient;

        #endregion

        #region Constructors

        private HttpClientWithProxyWrapper() { }

        #endregion

        #region Singleton Instance

        private static readonly Lazy<HttpClientWithProxyWrapper> Lazy =
            new Lazy<HttpClientWithProxyWrapper>(
                () =>
                {
                    return new HttpClientWithProxyWrapper();
                });

        public static HttpClientWithProxyWrapper Instance { get { return Lazy.Value; } }

        #endregion

        #region Public Methods

        public HttpClient HttpClient
        {
            // Stays on the shared HttpClientWrapper until GetHttpClientProxy has run at least
            // once.
            get { return _client ?? HttpClientWrapper.Instance; }
        }

        public HttpClient SecureHttpClient
        {
            get { return _secureClient ?? HttpClientWrapperSecure.Instance; }
        }

        public HttpClient GetHttpClientProxy(WebProxy proxy = null, bool reset = false)
        {
            // Calling with reset true and a null proxy replaces a proxied client with a direct
            // one.
            if (_hasSetClientProxy && !reset)
            {
                return _client;
            }

            if (proxy != null)
            {
                var handler = new HttpClientHandler { Proxy = proxy, UseProxy = true };
                // HttpClientFactory.Create uses the proxy handler as the innermost handler, so
                // requests leave through the proxy.
                _client = HttpClientFactory.Create(handler);
            }
            else
            {
                _client = new HttpClient();
            }

            _client.BaseAddress = new Uri(Settings.WebApiBaseUri);
            _client.Timeout = TimeSpan.FromSeconds(Settings.WebApiRequestTimeout);
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _hasSetClientProxy = true;
            return _client;
        }

        public HttpClient GetSecureHttpClientProxy(WebProxy proxy = null, bool reset = false)
        {
            if (_hasSetSecureClientProxy && !reset)
            {
                return _secureClient;
            }

            if (proxy != null)
            {
                var handler = new HttpClientHandler {Proxy = proxy, UseProxy = true};
                // The HMAC handler wraps the proxy handler, so each request passes through it
                // before being sent via the proxy.
                _secureClient = HttpClientFactory.Create(handler, new HmacAuthenticationDelegatingHandler());
            }
            else
            {
                // Without a proxy, the HMAC handler sits on the factory's default inner handler.
                _secureClient = HttpClientFactory.Create(new HmacAuthenticationDelegatingHandler());
            }

            _secureClient.BaseAddress = new Uri(Settings.WebApiBaseUri);
            _secureClient.Timeout = TimeSpan.FromSeconds(Settings.WebApiRequestTimeout);
            _secureClient.DefaultRequestHeaders.Accept.Clear();
            _secureClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _hasSetSecureClientProxy = true;
            return _secureClient;
        }

        #endregion
    }
}
