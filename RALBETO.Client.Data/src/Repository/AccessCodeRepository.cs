/*
 * Fetches access-code data from the web API for a student: the codes already activated, the
 * practice tests for a code, and whether an entered code is valid. Each method fills a ClientUri
 * route template with its arguments and sends it through the inherited HttpRequestFactory. On
 * success it wraps the body in an XmlDataResponse with status 1. Failures are logged and returned
 * as an error response with null data, not thrown. The optional proxy goes to RepositoryBase, and
 * the constructor sets the logger that these entries are written to.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Entities.WebApiResponse;

namespace RALBETO.Client.Data.Repository
{
    public class AccessCodeRepository : RepositoryBase, IAccessCodeRepository
    {
        #region Constructors

        /// <summary>
        /// Log is assigned after the base constructor runs, so entries from all three methods are
        /// attributed to AccessCodeRepository.
        /// </summary>
        public AccessCodeRepository(WebProxy proxy = null) : base(proxy)
        {
            Log = LoggingService.Instance.GetLogger(typeof(AccessCodeRepository));
        }

        #endregion

        #region Public Methods        

        /// <summary>
        /// Every failure path, whether a non-success status or an exception, ends in
        /// XmlResponseFactory(null, -1); callers receive no exception.
        /// </summary>
        public async Task<XmlDataResponse> GetActivatedCodes(long studentId)
        {
            LogEntering("GetActivatedCodes");
            try
            {
                // Only one argument is supplied, so the template may use only placeholder 0. A
                // higher index throws FormatException, which the catch turns into the error
                // response.
                var requestUri = string.Format(ClientUri.Instance.ApiGetActivatedCodesRoute, studentId);
                var response = await HttpRequestFactory(requestUri);
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsAsync<XElement>().Result;
                    // Exit is logged only on this success path; failures end in
                    // LogHttpRequestError instead.
                    LogExiting("GetActivatedCodes");
                    // The literal 1 marks success, as opposed to the Error status returned on
                    // every failure path.
                    return XmlResponseFactory(result, 1);
                }
            }
            catch (Exception ex)
            {
                LogException(studentId, ex, "GetActivatedCodes");
            }
            // Reached both after a non-success status and after a caught exception, so an
            // exception produces two log entries.
            LogHttpRequestError(studentId, "GetActivatedCodes");
            return XmlResponseFactory(null, (short)ServiceRequestStatusEnum.Error);
        }

        public async Task<XmlDataResponse> GetPracticeTests(long userId, long codeId, string lang)
        {
            LogEntering("GetPracticeTests");
            try
            {
                // Route arguments are positional: codeId, userId, lang, which differs from the
                // parameter order.
                var requestUri = string.Format(ClientUri.Instance.ApiGetPracticeTestRoute, codeId, userId, lang);
                var response = await HttpRequestFactory(requestUri);
                if (response.IsSuccessStatusCode)
                {
                    // Practice tests arrive wrapped in DataResultResponse and only its Data is
                    // passed on. The other calls read the body as XML directly.
                    var result = response.Content.ReadAsAsync<DataResultResponse>().Result;
                    LogExiting("GetPracticeTests");
                    return XmlResponseFactory(result.Data, 1);
                }
            }
            catch (Exception ex)
            {
                // The three arguments are joined into one string so that the log entry records the
                // whole request.
                LogException($"{userId}, {codeId}, {lang}", ex, "GetPracticeTests");
            }
            LogHttpRequestError($"{userId}, {codeId}, {lang}", "GetPracticeTests");
            return XmlResponseFactory(null, (short)ServiceRequestStatusEnum.Error);
        }

        public async Task<XmlDataResponse> ValidateAccessCode(long studentId, string accesscode, string lang)
        {
            LogEntering("ValidateAccessCode");
            try
            {
                // Positional route arguments: accesscode, studentId, lang.
                var requestUri = string.Format(ClientUri.Instance.ApiValidateAccessCodeRoute, accesscode, studentId, lang);
                var response = await HttpRequestFactory(requestUri);
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsAsync<XElement>().Result;
                    LogExiting("ValidateAccessCode");
                    return XmlResponseFactory(result, 1);
                }
            }
            catch (Exception ex)
            {
                LogException($"{studentId}, {accesscode}, {lang}", ex, "ValidateAccessCode");
            }
            // As in the other two methods, a caught exception also falls through to this line.
            LogHttpRequestError($"{studentId}, {accesscode}, {lang}", "ValidateAccessCode");
            return XmlResponseFactory(null, (short)ServiceRequestStatusEnum.Error);
        }

        #endregion
    }
}
