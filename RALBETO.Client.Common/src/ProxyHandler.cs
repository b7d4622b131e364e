namespace RALBETO.Client.Common
{
    /// <summary>
    /// The proxy settings handed along with the start arguments (ICommandObject.ProxyServer); the
    /// client's UserProxyDataHandler does the work.
    /// </summary>
    public class ProxyHandler
    {
    }
}
