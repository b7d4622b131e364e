/*
 * Declares asynchronous backend lookups for sample documents, statistics, update search and user
 * feedback. Some calls return typed lists; others return a raw XmlDataResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Entities.WebApiResponse;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Interface providing access to the backend data service functions.
    /// </summary>
    public interface IRalbetoRepository
    {
        /// <summary>
        /// Both sample-document lookups return the same SampleDocumentResult list type. One is
        /// keyed by a single question id and the other by a test id; both also take a language
        /// string.
        /// </summary>
        Task<List<SampleDocumentResult>> GetSampleDocumentsForQuestionAsync(long questionId, string language);
        Task<List<SampleDocumentResult>> GetSampleDocumentsForTestAsync(long testId, string language);

        /// <param name="studentId"></param>
        /// <param name="language"></param>
        Task<XmlDataResponse> GetStatisticsAsync(long studentId, string language);
        Task<XmlDataResponse> SearchUpdateAsync(string clientId, string clientVersion);
        Task<List<string>> GetUserFeedbackCategoriesAsync();
        /// <summary>
        /// Takes no arguments and yields only a bool.
        /// </summary>
        Task<bool> PostUserFeedbackAsync();
    }
}
