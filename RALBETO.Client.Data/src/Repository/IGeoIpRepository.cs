using System.Threading.Tasks;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Interface that provides access to the GeoIpLookup RestService for retrieving
    /// the client's IP address.
    /// </summary>
    public interface IGeoIpRepository
    {
        /// <summary>
        /// Returns the client's IP address as a plain string, not a parsed address.
        /// </summary>
        Task<string> GetGeoIp();
    }
}
