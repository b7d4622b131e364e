/*
 * Logs a student in against the web API. It sends the credentials with a fresh GUID as the login
 * id through the base class's HttpRequestFactory and converts the reply into an
 * AuthenticationResponse whose User carries a session string. A connection failure, any other
 * exception or a non-success status each produce a response with Success set to Error and null
 * Data, instead of throwing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Entities;
using RALBETO.Client.Data.Entities.Response;

namespace RALBETO.Client.Data.Repository
{
    public class AuthenticationRepository : RepositoryBase, IAuthenticationRepository
    {
        #region Constructors

        /// <summary>
        /// The proxy is stored by the base class, and its address is added to the connectivity
        /// error log.
        /// </summary>
        public AuthenticationRepository(WebProxy proxy = null) : base(proxy)
        {
            Log = LoggingService.Instance.GetLogger(typeof(AuthenticationRepository));
        }

        #endregion

        #region Public Methods

        public async Task<AuthenticationResponse> AuthenticateStudent(string uname, string pass, string ipAddress, string clientVersion, string clientLang)
        {
            LogEntering("AuthenticateStudent");
            var requestUri = ClientUri.Instance.ApiGetAuthenticateStudentRoute;
            // Created before the try so both catch blocks can include it in their log text.
            var sguid = Guid.NewGuid().ToString();
            try
            {
                // The password appears only in this request. Every log line below writes "***" in
                // its place.
                var parameters = new { Uname = uname, Pass = pass, LoginId = sguid, IpAddress = ipAddress, ClientVersion = clientVersion, ClientLang = clientLang };
                var response = await HttpRequestFactory(requestUri, parameters);
                if (response.IsSuccessStatusCode)
                {                    
                    var result = await response.Content.ReadAsAsync<AuthenticationResponse>();
                    // Success 1 means authenticated. Any other value still builds a User (Id 0
                    // when the service sends no Data), so the service's message reaches the caller.
                    if (result.Message.Success == 1)
                    {
                        // Appends the user id to the login GUID, for example "<guid>-42" for Id
                        // 42. If Success is 1 but Data is null, this throws and the general catch
                        // returns Error.
                        sguid += $"-{Convert.ToString(result.Data.Id)}";
                    }
                    else
                    {
                        // A failed login gets an empty session string rather than the GUID.
                        sguid = string.Empty;
                    }                    
                    LogExiting("AuthenticateStudent");
                    // Builds a new response that copies only Success and MessageSuccess from the
                    // service reply.
                    return new AuthenticationResponse
                    {
                        Message = new ResponseMessage
                        {
                            Success = result.Message.Success,
                            MessageSuccess = result.Message.MessageSuccess
                        },
                        Data = new User(result.Data?.Id ?? 0, result.Data?.FirstName, result.Data?.LastName, sguid)
                    };

                }
            }
            catch (HttpRequestException httpEx)
            {
                // This catch must precede the general one because HttpRequestException derives
                // from Exception.
                LogException(Proxy != null
                    ? $"Unable to connect to the remote server. Proxy Address: {Proxy.Address}"
                    : $"Unable to connect to the remote server", httpEx, "AuthenticateStudent");
                return new AuthenticationResponse
                {
                    Message = new ResponseMessage
                    {
                        Success = (short)ServiceRequestStatusEnum.Error,
                        MessageSuccess = "A connectivity error occurred. Please ensure that access to the Internet can be established.",
                        Exception = httpEx
                    },
                    Data = null
                };
            }
            catch (Exception ex)
            {
                LogException($"{uname}, ***, {sguid}, {ipAddress}, {clientVersion}, {clientLang}", ex, "AuthenticateStudent");
                return new AuthenticationResponse
                {
                    Message = new ResponseMessage
                    {
                        Success = (short)ServiceRequestStatusEnum.Error,
                        MessageSuccess = "A connectivity error occurred.Please ensure that access to the Internet can be established.",
                        Exception = ex
                    },
                    Data = null
                };
            }
            // Reached only when the status code was not successful, since every other path has
            // already returned.
            LogHttpRequestError($"{uname}, ***, {sguid}, {ipAddress}, {clientVersion}, {clientLang}", "AuthenticateStudent");
            return new AuthenticationResponse
            {
                Message = new ResponseMessage
                {
                    Success = (short)ServiceRequestStatusEnum.Error,
                    MessageSuccess = "A connectivity error occurred. Please ensure that access to the Internet can be established."
                },
                Data = null
            };
        }

        #endregion
    }
}
