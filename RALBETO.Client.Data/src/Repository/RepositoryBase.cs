using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Handlers;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Base for repositories that call the web service. Derived classes must assign Log before any
    /// logging helper runs, because the helpers call it without a null check.
    /// </summary>
    public abstract class RepositoryBase
    {
        protected const string ENTER_LOG_MESSAGE_FORMAT = "+ + + Entering {0} -----------------------";
        protected const string ERROR_CAUSE_STRING = "Inspect the StackTrace";
        protected const string EXITING_LOG_MESSAGE_FORMAT = "- - - Exiting {0} -----------------------";
        protected const string HTTP_REQUEST_FAILED_MESSAGE = "Response.IsSuccessStatusCode returned false meaning recieved some code other than Ok()- 200";
        protected const string LOG_HTTP_ERROR_FORMAT = "- - -Method: {0}: Parameter Value(s): {1} Cause: {2}";

        /// <summary>
        /// Proxy constructor
        /// </summary>
        /// <param name="proxy"></param>
        protected RepositoryBase(WebProxy proxy)
        {
            // A null proxy makes both request factories use the direct clients instead of the
            // proxy wrapper.
            Proxy = proxy;
        }

        protected ILog Log { get; set; }

        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// set in the constructor to use a proxy, else it is null
        /// </summary>
        protected WebProxy Proxy { get; set; }

        /// <summary>
        /// Http Request Factory - GET version
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        protected async Task<HttpResponseMessage> HttpRequestFactory(string route)
        {
            // Web Api server Authentication HMAC
            if (Settings.UseAuthentication)
            {
                // No Proxy
                if (Proxy == null)
                {
                    // The authentication setting is checked before the proxy, so each of the four
                    // setting combinations gets its own shared client instance.
                    return await HttpClientWrapperSecure.Instance.GetAsync(route);
                }
                // Use Proxy Settings
                return await HttpClientWithProxyWrapper.Instance.GetSecureHttpClientProxy(Proxy, false).GetAsync(route);
            }

            // NOT SECURE: (Web Api server NO Authentication)
            // No Proxy
            if (Proxy == null)
            {
                // Without authentication the unsigned wrapper is used, so requests carry no HMAC
                // signature.
                return await HttpClientWrapper.Instance.GetAsync(route);
            }
            // Use Proxy Settings
            return await HttpClientWithProxyWrapper.Instance.GetHttpClientProxy(Proxy, true).GetAsync(route);
        }

        /// <summary>
        /// Http Request Factory - POST version
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <param name="route"></param>
        /// <param name="requestObject"></param>
        /// <returns></returns>
        protected async Task<HttpResponseMessage> HttpRequestFactory<TModel>(string route, TModel requestObject)
        {
            // Web Api server Authentication HMAC
            if (Settings.UseAuthentication)
            {
                // No Proxy
                if (Proxy == null)
                {
                    // The POST path follows the same four-way choice as GET, with the model
                    // serialized as JSON.
                    return await HttpClientWrapperSecure.Instance.PostAsJsonAsync(route, requestObject);
                }
                // Use Proxy Settings
                return await HttpClientWithProxyWrapper.Instance.GetSecureHttpClientProxy(Proxy, false).PostAsJsonAsync(route, requestObject);
            }

            // NOT SECURE: (Web Api server NO Authentication)
            // No Proxy
            if (Proxy == null)
            {
                return await HttpClientWrapper.Instance.PostAsJsonAsync(route, requestObject);
            }
            // Use Proxy Settings
            return await HttpClientWithProxyWrapper.Instance.GetHttpClientProxy(Proxy, true).PostAsJsonAsync(route, requestObject);
        }

        /// <summary>
        /// log the enter of a method
        /// </summary>
        /// <param name="caller">to get the calling function name</param>
        public void LogEntering([CallerMemberName] string caller = "")
        {
            // caller is filled in by the compiler from the calling member's name, so callers pass
            // nothing.
            Log.LogI(string.Format(ENTER_LOG_MESSAGE_FORMAT, caller));
        }

        /// <summary>
        /// log an exception thrown in a method
        /// </summary>
        /// <param name="parametersString"></param>
        /// <param name="ex"></param>
        /// <param name="caller">to get the calling function name</param>
        public void LogException(object parametersString, Exception ex, [CallerMemberName] string caller = "")
        {
            // The exception goes to the logger separately, so the stack trace is kept alongside
            // the formatted line.
            Log.LogE(string.Format(LOG_HTTP_ERROR_FORMAT, caller, parametersString, ERROR_CAUSE_STRING), ex);
        }

        /// <summary>
        /// log the exit of a method
        /// </summary>
        /// <param name="caller">to get the calling function name</param>
        public void LogExiting([CallerMemberName] string caller = "")
        {
            Log.LogI(string.Format(EXITING_LOG_MESSAGE_FORMAT, caller));
        }

        /// <summary>
        /// log the error of a http request
        /// </summary>
        /// <param name="parametersString"></param>
        /// <param name="caller">to get the calling function name</param>
        public void LogHttpRequestError(object parametersString, [CallerMemberName] string caller = "")
        {
            Log.LogE(string.Format(LOG_HTTP_ERROR_FORMAT, caller, parametersString, HTTP_REQUEST_FAILED_MESSAGE));
        }

        /// <summary>
        /// Factory method to create a Result summary error or successful
        /// </summary>
        /// <param name="successResponse"></param>
        /// <param name="caller">to get the calling function name</param>
        /// <returns></returns>
        public ResponseMessage MessageResponseFactory(bool successResponse = true, [CallerMemberName] string caller = "")
        {
            // Success is stored as 1 or 0, and failure text names the calling member, for example
            // "Service Error: An error ocurred in GetStatisticsAsync!".
            return new ResponseMessage
            {
                Success = successResponse ? (short)1 : (short)0,
                MessageSuccess = successResponse ? "Successful" : "Service Error: An error ocurred in " + caller + "!"
            };
        }

        /// <summary>
        /// Maps a raw status and message to a ResponseMessage. Only a blank message is replaced by
        /// the generic text, and a non-blank message is always kept as given. message must not be
        /// null unless IsBlank accepts null.
        /// </summary>
        public ResponseMessage MessageResponseFactory(short success, string message)
        {
            // A blank message with the Error status gets the generic failure text. The caller
            // passed here is this method's name, not the original caller's.
            if (message.IsBlank() && success == (int)ServiceRequestStatusEnum.Error)
            {
                return MessageResponseFactory(false);
            }
            // A blank message with any positive status collapses to the generic success text with
            // Success = 1.
            if (message.IsBlank() && success > 0)
            {
                return MessageResponseFactory();
            }
            // Else...
            return new ResponseMessage
            {
                Success = success,
                MessageSuccess = message
            };
        }

        /// <summary>
        /// Factory method to create an XmlResult object
        /// default error and "" empty message status
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="success"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public XmlDataResponse XmlResponseFactory(XElement xml = null, short success = (int)ServiceRequestStatusEnum.Error, string message = "")
        {
            // With a blank message, only whether success is above zero survives: the exact status
            // value becomes 1 or 0.
            if (message.IsBlank())
            {
                return new XmlDataResponse(xml, MessageResponseFactory(success > 0));
            }
            // else...
            return new XmlDataResponse(xml, MessageResponseFactory(success, message));
        }

        /// <summary>
        /// Factory method to create an XmlResult object
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="responseMessage"></param>
        /// <returns></returns>
        public XmlDataResponse XmlResponseFactory(XElement xml, ResponseMessage responseMessage)
        {
            // Wraps the given message unchanged, so nothing is normalized here.
            return new XmlDataResponse(xml, responseMessage);
        }
    }
}
