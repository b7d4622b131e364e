/*
 * Declares the asynchronous backend calls used by the validation tool: tester sign-in, browsing
 * categories, products, tests and cultures, reading question data and guides, and writing scripts.
 * Ids here are int, not long. Several reads return IEnumerable sequences, and a guide may be
 * passed as a string and come back as an XElement.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using ObviVan.Services.Data.Response;
using RALBETO.Client.Data.Entities.WebApiResponse;
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Data.Entities.Response;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Interface providing access to the backend data service functions for ValidationTool client.
    /// </summary>
    public interface IValidationToolRespository
    {
        Task<TesterResponse> AuthenticateTester(string emailaddress, string password);
    
        Task<IEnumerable<CategoryItem>> GetCategories(); 

        Task<IEnumerable<LanguageItem>> GetCultures();
        /// <summary>
        /// The guide goes in as a string and comes back parsed as an XElement.
        /// </summary>
        Task<XElement> GetGuideFromUserTest(int testId, string guide);

        Task<IEnumerable<ProductItem>> GetProducts(int categoryId);

        /// <summary>
        /// This call identifies the language by an int id, while the neighbouring question lookup
        /// takes a language string.
        /// </summary>
        Task<QuestionItem> GetQuestionInfoAsync(int questionId, int languageId);
        Task<IEnumerable<QuestionItem>> GetQuestionNamesForTestAsync(int practiceTestId, string language);
        
        /// <param name="guide"></param>
        Task<IEnumerable<QuestionEntity>> GetTestQuestionsFromGuide(int testId, string language, string guide = null);
        Task<IEnumerable<TestItem>> GetTests(int productId, int modeId);
        Task<int> GetTestTypeAsync(int practiceTestId);

        Task<XElement> RunTest(int testId, string language);

        /// <summary>
        /// Both script updates take the same question id, script text, username and comment, and
        /// return a ResultResponse. One writes the script and the other the mirror.
        /// </summary>
        Task<ResultResponse> UpdateScriptAsync(int questionId, string script, string username, string comment);
        Task<ResultResponse> UpdateScriptMirrorAsync(int questionId, string script, string username, string comment);

        /// <param name="password"></param>
        Task<bool> ValidateCanUpdateScripts(string password);
    }
}
