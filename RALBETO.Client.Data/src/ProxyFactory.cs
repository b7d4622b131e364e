using System.Net;

namespace RALBETO.Client.Data
{
    public static class ProxyFactory
    {
        public static WebProxy GetWebProxy(bool useProxy, string ip, int port, bool useAuth, string username, string password, string domain)
        {
            var proxy = useProxy ? new WebProxy(ip, port) : null;

            // Without useProxy there is no proxy (null: connect directly). Credentials are attached
            // only when both flags are set, and the domain only when it is non-empty.
            if (!useProxy || !useAuth) return proxy;
            var credentials = (!string.IsNullOrEmpty(domain))
                ? new NetworkCredential(username, password, domain)
                : new NetworkCredential(username, password);
            proxy.Credentials = credentials;
            return proxy;
        }
    }
}
