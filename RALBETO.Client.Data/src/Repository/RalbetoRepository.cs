using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Entities.Request;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Entities.WebApiResponse;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Web service calls for documents, statistics, updates and feedback. Each call logs entry,
    /// then either returns parsed data with an exit log or falls through to an error log and a
    /// failure value.
    /// </summary>
    public class RalbetoRepository : RepositoryBase, IRalbetoRepository
    {
        /// <summary>
        /// proxy constructor
        /// </summary>
        /// <param name="proxy"></param>
        public RalbetoRepository(WebProxy proxy)
            : base(proxy)
        {
            // Log is set here because the base class helpers depend on it.
            Log = LoggingService.Instance.GetLogger(typeof(RalbetoRepository));
        }

        #region SAMPLE DOCUMENTS
        public async Task<List<SampleDocumentResult>> GetSampleDocumentsForQuestionAsync(long questionId, string language)
        {

            LogEntering();

            try
            {
                // Get question and answer pairs with sample documents for the question
                var response = await HttpRequestFactory(string.Format(ClientUri.Instance.ApiGetSampleDocumentsQuestionRoute, questionId, language));
                // A non-success status skips the return and falls through to the error log below,
                // with no exception logged.
                if (response.IsSuccessStatusCode)
                {
                    var results = await response.Content.ReadAsAsync<List<SampleDocumentResult>>();
                    LogExiting();
                    return results; // Good request
                }
            }
            catch (Exception ex)
            {
                // IMPLICIT ERROR: Error 'An HttpClient error occurred'. Look at the response from web api request BELOW
                LogException(string.Format("{0}, {1}", questionId, language), ex);
            }
            // IMPLICIT ERROR: Error 'HTTP request to web API route went bad. WebApi Did not return success'. Look at the response from web api request BELOW
            LogHttpRequestError(string.Format("{0}, {1}", questionId, language));
            // Null signals any failure. An exception logs twice: once with the exception and once
            // as a request error.
            return null;
        }

        /// <summary>
        /// Same flow as the question variant, keyed by test id.
        /// </summary>
        public async Task<List<SampleDocumentResult>> GetSampleDocumentsForTestAsync(long testId, string language)
        {
            LogEntering();

            try
            {
                // Get question and answer pairs with sample documents
                var response = await HttpRequestFactory(string.Format(ClientUri.Instance.ApiGetSampleDocumentsTestRoute, testId, language));
                if (response.IsSuccessStatusCode)
                {
                    var results = await response.Content.ReadAsAsync<List<SampleDocumentResult>>();
                    LogExiting();
                    return results; // Good request
                }
            }
            catch (Exception ex)
            {
                // IMPLICIT ERROR: Error 'An HttpClient error occurred'. Look at the response from web api request BELOW
                LogException(string.Format("{0}, {1}", testId, language), ex);
            }
            // IMPLICIT ERROR: Error 'HTTP request to web API route went bad. WebApi Did not return success'. Look at the response from web api request BELOW
            LogHttpRequestError(string.Format("{0}, {1}", testId, language));
            // Null means the request failed or threw.
            return null;
        }
        #endregion
        #region STATISTICS

        public async Task<XmlDataResponse> GetStatisticsAsync(long studentId, string language)
        {
            LogEntering();

            try
            {
                // Get statistics Xml string
                var response = await HttpRequestFactory(string.Format(ClientUri.Instance.ApiGetStatisticsRoute, studentId, language));
                if (response.IsSuccessStatusCode)
                {
                    var results = await response.Content.ReadAsAsync<XElement>();
                    LogExiting();
                    // Status 1 with a blank message yields an XmlDataResponse with the generic
                    // success message.
                    return XmlResponseFactory(results, 1); // Good request
                }
            }
            catch (Exception ex)
            {
                // IMPLICIT ERROR: Error 'An HttpClient error occurred'. Look at the response from web api request BELOW
                LogException(string.Format("{0}, {1}", studentId, language), ex);
            }
            // IMPLICIT ERROR: Error 'HTTP request to web API route went bad. WebApi Did not return success'. Look at the response from web api request BELOW
            LogHttpRequestError(string.Format("{0}, {1}", studentId, language));
            // Defaults give a null XML and the Error status with the generic failure message.
            return XmlResponseFactory();
        }
        #endregion

        #region UPDATE
        public async Task<XmlDataResponse> SearchUpdateAsync(string clientId, string clientVersion )
        {
            LogEntering();

            try
            {
                // Check to donwload update info
                // varible string url, used to localize string in subdirectory
                var url = string.Format(ClientUri.Instance.ApiSearchUpdatesRoute, clientId, clientVersion);
                // clientId and clientVersion fill the update route placeholders in that order.
                var response = await HttpRequestFactory(url);
                if (response.IsSuccessStatusCode)
                {
                    var results = await response.Content.ReadAsAsync<XElement>();
                    LogExiting();
                    return XmlResponseFactory(results, 1);
                }
            }
            catch (Exception ex)
            {
                // IMPLICIT ERROR: Error 'An HttpClient error occurred'. Look at the response from web api request BELOW
                LogException(string.Format("{0}, {1}", clientId, clientVersion), ex);
            }
            // IMPLICIT ERROR: Error 'HTTP request to web API route went bad. WebApi Did not return success'. Look at the response from web api request BELOW
            LogHttpRequestError(string.Format("{0}, {1}", clientId, clientVersion));
            // A failure returns the default error response, the same as for statistics.
            return XmlResponseFactory();
        }
        #endregion

        #region USER FEEDBACK
        public async Task<List<string>> GetUserFeedbackCategoriesAsync()
        {
            LogEntering();
            LogEntering();

            try
            {
                // Get user feedback categories
                string.Format(ClientUri.Instance.ApiGetUserFeedbackCategories);

                // The route has no placeholders and is used as given.
                var response = await HttpRequestFactory(ClientUri.Instance.ApiGetUserFeedbackCategories);
                if (response.IsSuccessStatusCode)
                {
                    // The body is read as a JSON list of category names.
                    var results = await response.Content.ReadAsAsync<List<string>>();
                    LogExiting();
                    return results; // Good request
                }
            }
            catch (Exception ex)
            {
                // IMPLICIT ERROR: Error 'An HttpClient error occurred'. Look at the response from web api request BELOW
                LogException("", ex);
            }
            // IMPLICIT ERROR: Error 'HTTP request to web API route went bad. WebApi Did not return success'. Look at the response from web api request BELOW
            LogHttpRequestError("");
            // Null means the request failed or threw. An empty parameter string is logged because
            // this call takes no arguments.
            return null;
        }

        public Task<bool> PostUserFeedbackAsync()
        {
            return null;
        }
        #endregion
    }
}
