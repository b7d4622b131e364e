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
        private static readonly Lazy<RepositoryFactory> Singleton = new Lazy<RepositoryFactory>(() => new RepositoryFactory());

        private RepositoryFactory() { }

        public static RepositoryFactory Instance => Singleton.Value;

        public IAccessCodeRepository CreateAccessCodeRepository(WebProxy proxy)
        {
            var repository = new AccessCodeRepository(proxy);

            return repository;
        }        

        public IAuthenticationRepository CreateAuthenticationRepository(WebProxy proxy)
        {
            var repository = new AuthenticationRepository(proxy);

            return repository;
        }

        public IGeoIpRepository CreateGeoIpRepository(WebProxy proxy)
        {
            var repository = new GeoIpRepository(proxy);

            return repository;
        }

        public IRalbetoRepository CreateRalbetoRepository(WebProxy proxy)
        {
            var repository = new RalbetoRepository(proxy);

            return repository;
        }

        public IValidationToolRespository CreateValidationToolRespository(WebProxy proxy)
        {
            var repository = new ValidationToolRespository(proxy);

            return repository;
        }

        public IPracticeTestRepository CreatePracticeTestRepository(WebProxy proxy)
        {
            var repository = new PracticeTestRepository(proxy);

            return repository;
        }

        /// <summary>
        /// Returns the same type as CreateValidationToolRespository. Both names stay callable, so
        /// changing either one affects existing callers.
        /// </summary>
        public IValidationToolRespository CreateValidationToolRepository(WebProxy proxy)
        {
            var repository = new ValidationToolRespository(proxy);

            return repository;
        }

        public IGeoIpRepository CreateGeoIpRepositoryRepository(WebProxy proxy)
        {
            var repository = new GeoIpRepository(proxy);

            return repository;
        }
    }
}
