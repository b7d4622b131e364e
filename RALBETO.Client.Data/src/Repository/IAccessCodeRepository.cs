using System.Threading.Tasks;
using RALBETO.Client.Data.Entities.Response;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Interface providing access to the backend data service functions regarding <see cref="Entities.AccessCode"/> entities.
    /// </summary>
    public interface IAccessCodeRepository
    {
        /// <summary>
        /// Gets the currently active <see cref="Entities.AccessCode"/> entities for the authenticated <param name="studentId"></param>.
        /// </summary>
        /// <param name="studentId"></param>
        /// <returns>
        /// An <see cref="XmlDataResponse"/> containing the result of the request.
        /// </returns>
        Task<XmlDataResponse> GetActivatedCodes(long studentId);

        /// <summary>
        /// Gets all practice tests contained within the provided <param name="accessCodeId"></param>.
        /// </summary>
        /// <param name="studentId"></param>
        /// <param name="accessCodeId"></param>
        /// <param name="language"></param>
        /// <returns>
        /// An <see cref="XmlDataResponse"/> containing the result of the request.
        /// </returns>
        Task<XmlDataResponse> GetPracticeTests(long studentId, long accessCodeId, string language);

        /// <summary>
        /// Determines if the supplied <param name="accessCodeString"></param> is a valid code owned by the authenticated <param name="studentId"></param>
        /// </summary>
        /// <param name="studentId"></param>
        /// <param name="accessCodeString"></param>
        Task<XmlDataResponse> ValidateAccessCode(long studentId, string accessCodeString, string language);
    }
}
