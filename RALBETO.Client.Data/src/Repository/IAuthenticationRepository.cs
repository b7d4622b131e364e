using System.Threading.Tasks;
using RALBETO.Client.Data.Entities.Response;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Interface that provides access to the web service responsible for authenticating student users.
    /// </summary>
    public interface IAuthenticationRepository
    {
        /// <summary>
        /// Authenticates a student based on the provided <param name="uname"></param> and <param name="pass"></param> credentials.
        /// </summary>
        /// <param name="uname"></param>
        /// <param name="pass"></param>
        /// <returns>
        /// An <see cref="AuthenticationResponse"/> containing the result of the authentication request.
        /// </returns>
        Task<AuthenticationResponse> AuthenticateStudent(string uname,
                                                         string pass,
                                                         string ipAddress,
                                                         string clientVersion,
                                                         string clientLang);
    }
}
