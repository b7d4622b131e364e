/*
 * Hands out repositories behind their interfaces. Each create method passes the caller's proxy,
 * which may be null, straight to a new repository's constructor, so repositories built with
 * different proxies can exist side by side. The factory itself keeps no state.
 */
using System;
using System.Net;
using RALBETO.Client.Data.Repository;

namespace RALBETO.Client.Data
{
    /// <summary>
    /// Singleton that creates a new repository on every call.
    /// </summary>
    public class RepositoryFactory
    {
        /// <summary>
        /// Lazy creates the single instance thread-safely the first time Instance is read.
        /// </summary>
        private static readonly Lazy<RepositoryFactory> Singleton = new Lazy<RepositoryFactory>(() => new RepositoryFactory());

        /// <summary>
        /// The private constructor leaves Instance as the only way to obtain the factory.
        /// </summary>
        private RepositoryFactory() { }

        public static RepositoryFactory Instance => Singleton.Value;

        public IAccessCodeRepository CreateAccessCodeRepository(WebProxy proxy)
        {
            return new AccessCodeRepository(proxy);
        }        

        public IAuthenticationRepository CreateAuthenticationRepository(WebProxy proxy)
        {
            return new AuthenticationRepository(proxy);
        }

        public IGeoIpRepository CreateGeoIpRepository(WebProxy proxy)
        {
            return new GeoIpRepository(proxy);
        }

        public IRalbetoRepository CreateRalbetoRepository(WebProxy proxy)
        {
            return new RalbetoRepository(proxy);
        }

        public IValidationToolRespository CreateValidationToolRespository(WebProxy proxy)
        {
            return new ValidationToolRespository(proxy);
        }

        public IPracticeTestRepository CreatePracticeTestRepository(WebProxy proxy)
        {
            return new PracticeTestRepository(proxy);
        }

        /// <summary>
        /// Returns the same type as CreateValidationToolRespository. Both names stay callable, so
        /// changing either one affects existing callers.
        /// </summary>
        public IValidationToolRespository CreateValidationToolRepository(WebProxy proxy)
        {
            return new ValidationToolRespository(proxy);
        }

        /// <summary>
        /// Builds the same GeoIpRepository as CreateGeoIpRepository.
        /// </summary>
        public IGeoIpRepository CreateGeoIpRepositoryRepository(WebProxy proxy)
        {
            return new GeoIpRepository(proxy);
        }
    }
}
