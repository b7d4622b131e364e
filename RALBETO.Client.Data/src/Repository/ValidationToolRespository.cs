/*
 * Each public method names a ClientUri.ApiVTool* route, fills it with string.Format, and hands
 * Call a value to log on failure, a lambda that sends through HttpRequestFactory, a lambda that
 * reads the typed body, and the fallback. The others deserialize replies as they come, while
 * GetQuestionInfoAsync and GetTestQuestionsFromGuide parse the instructions XML and pull the
 * coloured keywords out through InstructionHelper. The live and mirror script updates differ only
 * in route and share UpdateScript. A reply is read only after Call's success-status check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using ObviVan.Services.Data.Response;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Entities.ComplexTypeAdapters;
using RALBETO.Client.Data.Entities.Request;
using RALBETO.Client.Data.Entities.WebApiResponse;
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Validation-tool services (ClientUri.ApiVTool* routes). Like the other repositories it never
    /// throws to the caller: a failure gives null (lists, XML, tester), -1 (test type), false
    /// (update right) or an unsuccessful ResultResponse.
    /// </summary>
    public class ValidationToolRespository : RepositoryBase, IValidationToolRespository
    {
        /// <summary>
        /// The proxy goes to the base class; Log is set to a logger named after this class.
        /// </summary>
        public ValidationToolRespository(WebProxy proxy = null) : base(proxy)
        {
            Log = LoggingService.Instance.GetLogger(typeof(ValidationToolRespository));
        }

        /// <summary>
        /// Only the e-mail address is handed to Call for logging; the password travels only in the
        /// request object.
        /// </summary>
        public async Task<TesterResponse> AuthenticateTester(string emailaddress, string password)
        {
            return await Call(emailaddress, () => HttpRequestFactory(ClientUri.Instance.ApiVToolAuthenticateTesterRoute, new { EmailAddress = emailaddress, Password = password }),
                r => r.Content.ReadAsAsync<TesterResponse>(), null);
        }

        /// <summary>
        /// Takes no parameters, so a failure logs an empty string.
        /// </summary>
        public async Task<IEnumerable<CategoryItem>> GetCategories()
        {
            return await Call("", () => HttpRequestFactory(ClientUri.Instance.ApiVToolCategoriesRoute),
                r => r.Content.ReadAsAsync<List<CategoryItem>>(), null);
        }

        public async Task<IEnumerable<LanguageItem>> GetCultures()
        {
            return await Call("", () => HttpRequestFactory(ClientUri.Instance.ApiVToolCulturesRoute),
                r => r.Content.ReadAsAsync<List<LanguageItem>>(), null);
        }

        /// <summary>
        /// The guide text is sent in the request object and also appears in the logged parameters.
        /// </summary>
        public async Task<XElement> GetGuideFromUserTest(int testId, string guide)
        {
            return await Call($"{testId}, {guide}", () => HttpRequestFactory(string.Format(ClientUri.Instance.ApiVToolGuideFromUserTestRoute, testId), new { Guide = guide }),
                r => r.Content.ReadAsAsync<XElement>(), null);
        }

        public async Task<IEnumerable<ProductItem>> GetProducts(int categoryId)
        {
            return await Call(categoryId, () => HttpRequestFactory(string.Format(ClientUri.Instance.ApiVToolProductsRoute, categoryId)),
                r => r.Content.ReadAsAsync<List<ProductItem>>(), null);
        }

        /// <summary>
        /// The script, templates (sample document names) and the orange, blue and red keywords of
        /// the instructions.
        /// </summary>
        public async Task<QuestionItem> GetQuestionInfoAsync(int questionId, int languageId)
        {
            // Returns null on failure, including malformed Instructions or SampleDocs XML, because
            // XElement.Parse throws inside the read lambda, where Call catches it.
            return await Call($"{questionId}, {languageId}", () => HttpRequestFactory(string.Format(ClientUri.Instance.ApiVToolQuestionInfoRoute, questionId, languageId)),
                async r =>
                {
                    // A missing Id or Ver becomes 0, and Id is narrowed from long to int.
                    var q = await r.Content.ReadAsAsync<SingleQuestionResult>();
                    var instructions = InstructionHelper.GetInstructionsString(ParseOrEmpty(q.Instructions, "Instructions"));
                    // Each child of SampleDocs yields its text as a template name, so two children
                    // holding a.docx and b.xlsx give [a.docx, b.xlsx], and blank SampleDocs gives
                    // an empty array; the constructor takes only orange and blue words, so red is
                    // set in the initializer.
                    return new QuestionItem((int)(q.Id ?? 0L), q.Name, q.Script,
                        ParseOrEmpty(q.SampleDocs, "SampleDocs").Elements().Select(d => d.Value).ToArray(),
                        Words(instructions, EKeywordColor.Orange).ToArray(), Words(instructions, EKeywordColor.Blue).ToArray(), q.Ver ?? 0)
                    {
                        RedWords = Words(instructions, EKeywordColor.Red).ToArray()
                    };
                }, null);
        }

        public async Task<IEnumerable<QuestionItem>> GetQuestionNamesForTestAsync(int practiceTestId, string language)
        {
            return await Call($"{practiceTestId}, {language}", () => HttpRequestFactory(string.Format(ClientUri.Instance.ApiVToolQuestionNamesRoute, practiceTestId, language)),
                r => r.Content.ReadAsAsync<List<QuestionItem>>(), null);
        }

        /// <summary>
        /// The questions of the test named in the guide (&lt;t&gt;&lt;q id/&gt;…&lt;/t&gt;; all of
        /// them without a guide), with their points and keywords taken from the instructions.
        /// </summary>
        public async Task<IEnumerable<QuestionEntity>> GetTestQuestionsFromGuide(int testId, string language, string guide = null)
        {
            // guide may be null; it is still sent as the Guide member.
            return await Call($"{testId}, {language}", () => HttpRequestFactory(string.Format(ClientUri.Instance.ApiVToolQuestionsFromGuideRoute, testId, language), new { Guide = guide }),
                async r =>
                {
                    // If the reader yields a null list, Select throws and Call turns that into a
                    // null result.
                    var rows = await r.Content.ReadAsAsync<List<QuestionsByNewTestResult>>();
                    // ToList runs the projection inside Call's try; a lazy sequence would parse
                    // the XML only when the caller enumerated it, after Call had returned, and a
                    // parse error would then reach the caller.
                    return rows.Select(q =>
                    {
                        // Blank instructions become an empty Instructions element instead of
                        // failing in XElement.Parse.
                        var xInstructions = ParseOrEmpty(q.Instructions, "Instructions");
                        var instructions = InstructionHelper.GetInstructionsString(xInstructions);
                        // XPoints holds the cleaned instructions serialized back to XML text;
                        // XSampleDocs keeps the raw SampleDocs string unparsed.
                        return new QuestionEntity
                        {
                            Id = (int)(q.Id ?? 0L),
                            Name = q.Name,
                            App = q.App,
                            Version = q.Ver ?? 0,
                            SampleDocsFolder = q.SampleDocsFolder,
                            XSampleDocs = q.SampleDocs,
                            XPoints = InstructionHelper.CleanInstructions(xInstructions).ToString(),
                            RedWords = Words(instructions, EKeywordColor.Red),
                            GreenWords = Words(instructions, EKeywordColor.Green),
                            PurpleWords = Words(instructions, EKeywordColor.Purple),
                            OrangeWords = Words(instructions, EKeywordColor.Orange),
                            BlueWords = Words(instructions, EKeywordColor.Blue),
                            BlackWords = Words(instructions, EKeywordColor.Black)
                        };
                    }).ToList();
                }, null);
        }

        public async Task<IEnumerable<TestItem>> GetTests(int productId, int modeId)
        {
            return await Call($"{productId}, {modeId}", () => HttpRequestFactory(string.Format(ClientUri.Instance.ApiVToolTestsRoute, productId, modeId)),
                r => r.Content.ReadAsAsync<List<TestItem>>(), null);
        }

        /// <summary>
        /// A failed call gives -1, so callers test for that value instead of catching an exception.
        /// </summary>
        public async Task<int> GetTestTypeAsync(int practiceTestId)
        {
            return await Call(practiceTestId, () => HttpRequestFactory(string.Format(ClientUri.Instance.ApiVToolTestTypeRoute, practiceTestId)),
                r => r.Content.ReadAsAsync<int>(), -1);
        }

        public async Task<XElement> RunTest(int testId, string language)
        {
            return await Call($"{testId}, {language}", () => HttpRequestFactory(string.Format(ClientUri.Instance.ApiVToolRunTestRoute, testId, language)),
                r => r.Content.ReadAsAsync<XElement>(), null);
        }

        /// <summary>
        /// Both update methods build the same request; only the route chooses the live or the
        /// mirror script.
        /// </summary>
        public async Task<ResultResponse> UpdateScriptAsync(int questionId, string script, string username, string comment)
        {
            return await UpdateScript(ClientUri.Instance.ApiVToolUpdateScriptRoute, questionId, script, username, comment);
        }

        public async Task<ResultResponse> UpdateScriptMirrorAsync(int questionId, string script, string username, string comment)
        {
            return await UpdateScript(ClientUri.Instance.ApiVToolUpdateScriptMirrorRoute, questionId, script, username, comment);
        }

        /// <summary>
        /// A mask stands in for the logged parameters so the password is kept out of the log; a
        /// refused or failed call reads as false.
        /// </summary>
        public async Task<bool> ValidateCanUpdateScripts(string password)
        {
            return await Call("***", () => HttpRequestFactory(ClientUri.Instance.ApiVToolValidateCanUpdateRoute, new { Password = password }),
                r => r.Content.ReadAsAsync<bool>(), false);
        }

        /// <summary>
        /// Logs the question id and user name but not the script or comment; CallerMemberName
        /// records UpdateScript for both public entry points.
        /// </summary>
        private async Task<ResultResponse> UpdateScript(string route, int questionId, string script, string username, string comment)
        {
            var request = new ScriptUpdateRequest { QuestionId = questionId, Script = script, UserName = username, Comment = comment };
            // A new unsuccessful ResultResponse is the fallback, so a failed call still returns an
            // object whose Success is false.
            return await Call($"{questionId}, {username}", () => HttpRequestFactory(route, request),
                r => r.Content.ReadAsAsync<ResultResponse>(), new ResultResponse { Success = false });
        }

        /// <summary>
        /// Sends the request and reads a success reply; anything else is logged and gives
        /// failure.
        /// </summary>
        private async Task<T> Call<T>(object parameters, Func<Task<HttpResponseMessage>> send, Func<HttpResponseMessage, Task<T>> read, T failure,
            [System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            // The compiler fills caller with the calling method's name, GetTests for example, and
            // every log entry uses it.
            LogEntering(caller);
            try
            {
                var response = await send();
                // A non-success status skips the reader and falls through to the request-error
                // log, with no exception entry.
                if (response.IsSuccessStatusCode)
                {
                    var result = await read(response);
                    LogExiting(caller);
                    return result;
                }
            }
            catch (Exception ex)
            {
                // After an exception both LogException and LogHttpRequestError run, so the failure
                // leaves two entries; the exception is not rethrown.
                LogException(parameters, ex, caller);
            }
            LogHttpRequestError(parameters, caller);
            return failure;
        }

        /// <summary>
        /// Gives an empty element with the given name when the text is blank, so callers can use
        /// Elements() or clean it without a null check; non-blank text that is not well-formed XML
        /// throws.
        /// </summary>
        private static XElement ParseOrEmpty(string xml, string name)
        {
            return xml.IsBlank() ? new XElement(name) : XElement.Parse(xml);
        }

        /// <summary>
        /// Null or empty instructions give a new empty list without calling InstructionHelper, so
        /// keyword lists are never null here.
        /// </summary>
        private static List<string> Words(string instructions, EKeywordColor color)
        {
            return string.IsNullOrEmpty(instructions) ? new List<string>() : InstructionHelper.GetFontColorTagContent(instructions, color);
        }
    }
}
