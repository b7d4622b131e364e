/*
 * Fetches text from a fixed external host with a GET request, using a short-lived client that goes
 * through the proxy when one is set. It returns the response body on success and an empty string
 * on an exception or a non-success status. The client is disposed in finally on every path.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.Data.Repository
{
    public class GeoIpRepository : RepositoryBase, IGeoIpRepository
    {
        #region Constructors

        public GeoIpRepository(WebProxy proxy = null) : base(proxy)
        {
            Log = LoggingService.Instance.GetLogger(typeof(GeoIpRepository));
        }

        #endregion

        #region Implementation of IGeoIpRepository

        public async Task<string> GetGeoIp()
        {
            LogEntering("GetGeoIp");
            var requestUri = ClientUri.Instance.ApiGeoIpRoute;
            // Declared outside the try so the finally block can reach it.
            HttpClient client = null;
            try
            {
                // Uses its own client rather than the shared ones because the base address differs
                // from the configured web API; it is disposed on every path.
                client = (Proxy == null)
                    ? new HttpClient()
                    : new HttpClient(new HttpClientHandler { Proxy = Proxy, UseProxy = true });
                // The base address is fixed here. The request path comes from ClientUri and is
                // resolved against it.
                client.BaseAddress = new Uri("http://ip4.telize.com/");
                var response = await client.GetAsync(requestUri);
                    
                // Exit is logged before the status check, so it is recorded for failed statuses as
                // well.
                LogExiting("GetGeoIp");
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                LogException("GetGeoIp", ex, "GetGeoIp");
                // Callers get an empty string instead of an exception. The finally block still
                // disposes the client.
                return "";
            }
            finally
            {
                if (client != null) client.Dispose();
            }
            LogHttpRequestError("GetGeoIp", "GetGeoIp");
            return "";
        }

        #endregion
    }
}
