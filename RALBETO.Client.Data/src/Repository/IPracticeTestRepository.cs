/*
 * Declares an asynchronous contract for test operations: starting new and trial tests, loading
 * saved data, notes and questions, and saving or completing a user test. Results arrive as
 * XmlDataResponse, ResponseMessage or dedicated question response types. Test guides travel as
 * XElement. Ids are long, and most lookups also take a language string.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using RALBETO.Client.Data.Entities;
using RALBETO.Client.Data.Entities.Response;

namespace RALBETO.Client.Data.Repository
{
  /// <summary>
    /// Interface providing access to the backend data service functions regarding <see cref="Entities.Test"/> entities.
    /// </summary>
    public interface IPracticeTestRepository
    {
        /// <param name="userTest"></param>
        Task<ResponseMessage> CompleteUserTestAsync(UserTest userTest);
        /// <summary>
        /// This overload takes the completion values separately: elapsed time split into hours,
        /// minutes and seconds, the current question id, an int status score, a long score, and the
        /// guide as an XElement.
        /// </summary>
        Task<ResponseMessage> CompleteUserTestAsync(long usertestid, int hours, int minutes, int seconds, long currentquestionid, int statusScore, long score, XElement guide);

        Task<XmlDataResponse> GetNoteAsync(long testId, string language);
        Task<GetQuestionsFromTestTakenResponse> GetQuestionsFromTestTakenAsync(long practiceTestResultId, string language);
        /// <summary>
        /// Unlike the taken-test variant above, the trial-test question lookup also needs the guide
        /// XElement passed in.
        /// </summary>
        Task<GetQuestionsFromTrialTestResponse> GetQuestionsFromTrialTestAsync(long testId, string language, XElement xmlTestGuide);
        Task<XmlDataResponse> GetSavedTestDataAsync(long practiceTestResultId, string language);

        /// <param name="studentId"></param>
        /// <param name="language"></param>
        Task<XmlDataResponse> GetSavedTestsAsync(long studentId, string language);
        Task<XmlDataResponse> GetTrialTestsAsync(string language);
        /// <summary>
        /// Guides are fetched by test id for trial tests, but by practice test result id for user
        /// tests.
        /// </summary>
        Task<XmlDataResponse> GetXmlGuideFromTrialTestAsync(long testId);
        Task<XmlDataResponse> GetXmlGuideFromUserTestAsync(long practiceTestResultId);

        /// <param name="studentId"></param>
        /// <param name="testId"></param>
        /// <param name="accessCodeId"></param>
        /// <param name="language"></param>
        /// <param name="isAdaEnabled">Indicates whether or not the client is ADA-enabled.</param>
        Task<XmlDataResponse> RunNewTestAsync(long studentId,
                                              long testId,
                                              long accessCodeId,
                                              string language,
                                              bool isAdaEnabled);
        Task<XmlDataResponse> RunTrialTestAsync(long testId, string language);
        Task<ResponseMessage> SaveUserTestAsync(UserTest userTest);
        /// <summary>
        /// This save overload has the same time, question and guide parameters as the completion
        /// overload, but an int in-process flag replaces the two score values.
        /// </summary>
        Task<ResponseMessage> SaveUserTestAsync(long usertestid, int hours, int minutes, int seconds, long currentquestionid, int inprocess, XElement guide);
    }
}
