namespace RALBETO.Client.Data.Repository
{
    #region Import Directives

    using Common;
    using Common.Global;
    using Entities;
    using Entities.Response;
    using log4net;
    using Models.Entities;
    using Models.Enum;
    using Models.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    #endregion Import Directives

    /// <summary>
    /// Class that manages Practice Test related actions
    /// </summary>
    public class PracticeTestRepository : RepositoryBase, IPracticeTestRepository
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PracticeTestRepository"/> class.
        /// </summary>
        /// <param name="proxy">Web proxy either for authenticated or unauthenticated service.</param>
        public PracticeTestRepository(WebProxy proxy = null)
            : base(proxy)
        {
            // Each repository instance gets the logger for this type. Every Entering, Exiting and
            // error entry below goes through it.
            this.Log = LoggingService.Instance.GetLogger(typeof(PracticeTestRepository));
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Complete the sent user test and return the result of the process
        /// </summary>
        /// <param name="userTest">UserTest as the <see cref="UserTest"/>
        /// information to complete the process.</param>
        /// <returns>The result of the process as <see cref="Task"/>
        /// of type <see cref="ResponseMessage"/></returns>
        public async Task<ResponseMessage> CompleteUserTestAsync(UserTest userTest)
        {
            this.LogEntering("CompleteUserTestAsync");

            try
            {
                // The anonymous object's property names form the request body the service binds
                // to, so renaming any of them changes the contract. The guide is sent as its XML
                // string. A null Guide throws here and ends in the catch.
                var completeUserTestMessage = await this.HttpRequestFactory(
                    ClientUri.Instance.ApiCompleteUserTestRoute,
                    new
                    {
                        userTestId = userTest.UserTestId,
                        hrs = userTest.Hrs,
                        min = userTest.Min,
                        sec = userTest.Sec,
                        currentQuestionId = userTest.CurrentQuestionId,
                        statusScore = userTest.StatusScore,
                        score = userTest.Score,
                        guide = userTest.Guide.ToString()
                    });
                // Only a success status reads the body. Any other status skips to the shared
                // failure return after the try.
                if (completeUserTestMessage.IsSuccessStatusCode)
                {
                    var result = await completeUserTestMessage.Content.ReadAsAsync<ResponseMessage>();
                    this.LogExiting("CompleteUserTestAsync");

                    // The response is rebuilt from the service's Success and MessageSuccess. Only
                    // those two fields reach the caller.
                    return MessageResponseFactory(result.Success, result.MessageSuccess);
                }
            }
            catch (Exception ex)
            {
                this.LogException( userTest.UserTestId.ToString(), ex, "CompleteUserTestAsync");
            }

            // Reached both after a caught exception and after a non-success status. Both cases are
            // logged as an HTTP request error and return a false response.
            this.LogHttpRequestError(userTest.UserTestId.ToString(), "CompleteUserTestAsync");
            return MessageResponseFactory(false, "CompleteUserTestAsync");
        }
        /// <summary>
        /// complete user test as an asynchronous operation.
        /// </summary>
        /// <param name="usertestid">
        /// User Test ID of <see cref="long"/> type from the test being taken
        /// </param>
        /// <param name="hours">
        /// Hours taken of <see cref="int"/> type to finish the test
        /// </param>
        /// <param name="minutes">
        /// Minutes taken of <see cref="int"/> type to finish the test
        /// </param>
        /// <param name="seconds">
        /// Seconds taken of <see cref="int"/> type to finish the test
        /// </param>
        /// <param name="currentquestionid">
        /// Current Question ID of <see cref="long"/> type of the question being taken.
        /// </param>
        /// <param name="statusScore">Status Score of <see cref="int"/> type</param>
        /// <param name="score">Score of <see cref="long"/> type</param>
        /// <param name="guide">Guide of <see cref="XElement"/> type</param>
        /// <returns>The Task result contains a <see cref="ResponseMessage"/> of type <see cref="bool"/> Success</returns>
        public async Task<ResponseMessage> CompleteUserTestAsync(long usertestid, int hours, int minutes, int seconds, long currentquestionid, int statusScore, long score, XElement guide)
        {
            this.LogEntering("CompleteUserTestAsync");

            try
            {
                // Same request body as the UserTest overload, built from separate arguments. The
                // property names must stay in step with the other overload and with the service. A
                // null guide throws here and is caught.
                var completeUserTestMessage = await this.HttpRequestFactory(
                    ClientUri.Instance.ApiCompleteUserTestRoute,
                    new
                    {
                        userTestId = usertestid,
                        hrs = hours,
                        min = minutes,
                        sec = seconds,
                        currentQuestionId = currentquestionid,
                        statusScore = statusScore,
                        score = score,
                        guide = guide.ToString()
                    });
                if (completeUserTestMessage.IsSuccessStatusCode)
                {
                    var result = await completeUserTestMessage.Content.ReadAsAsync<ResponseMessage>();
                    this.LogExiting("CompleteUserTestAsync");

                    // Only Success and MessageSuccess from the service are passed on.
                    return MessageResponseFactory(result.Success, result.MessageSuccess);
                }
            }
            catch (Exception ex)
            {
                this.LogException(usertestid.ToString(), ex, "CompleteUserTestAsync");
            }

            // Shared failure path for exceptions and non-success statuses. In both cases the
            // result is a false response.
            this.LogHttpRequestError(usertestid.ToString(), "CompleteUserTestAsync");
            return MessageResponseFactory(false, "CompleteUserTestAsync");
        }

        /// <summary>
        /// Retrieves the note of a test as an asynchronous operation.
        /// </summary>
        /// <param name="testId">Test ID as <see cref="long"/> type.</param>
        /// <param name="language">Language as <see cref="string"/> type.</param>
        /// <returns>Asynchronous task with the <see cref="XmlDataResponse"/> result from the process.</returns>
        public async Task<XmlDataResponse> GetNoteAsync(long testId, string language)
        {
            this.LogEntering("GetNoteAsync");

            try
            {
                // The test id and language are placed into the route template in that order, as
                // {0} and {1}.
                var getNoteMessage = await this.HttpRequestFactory(String.Format(ClientUri.Instance.ApiGetNoteRoute, testId, language));
                if (getNoteMessage.IsSuccessStatusCode)
                {
                    var xml = await getNoteMessage.Content.ReadAsAsync<XElement>();
                    // A root element whose name contains "nil" is taken to mean the service had no
                    // note for this test and language. The caller then gets a successful response
                    // with null XML, so "no note" is not reported as an error. The match is a
                    // substring test, so any element name containing those letters takes this
                    // branch.
                    if (xml.Name.ToString().Contains("nil"))
                    {// Response empty content
                        this.LogExiting("GetNoteAsync");
                        // No note is treated as success with null data, so callers must check for
                        // null XML.
                        return this.XmlResponseFactory(null, this.MessageResponseFactory(true, "GetNoteAsync"));
                    }
                    else
                    {// Response fullfilled
                        this.LogExiting("GetNoteAsync");
                        return this.XmlResponseFactory(xml, this.MessageResponseFactory(true, "GetNoteAsync"));
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogException(testId + ", " + language, ex, "GetNoteAsync");
            }

            this.LogHttpRequestError(testId + ", " + language, "GetNoteAsync");
            // Failure uses the single-argument factory. Unlike the success branches, it attaches
            // no explicit message response.
            return XmlResponseFactory(null);
        }

        /// <summary>
        /// Retrieves the Questions from TestTaken.
        /// </summary>
        /// <param name="testResultId">Test result ID as <see cref="long"/> type.</param>
        /// <param name="lang">Language as <see cref="string"/> type.</param>
        /// <returns>Asynchronous task with the <see cref="GetQuestionsFromTestTakenResponse"/> result from the process.</returns>
        public async Task<GetQuestionsFromTestTakenResponse> GetQuestionsFromTestTakenAsync(long testResultId, string lang)
        {
            this.LogEntering("GetQuestionsFromTestTakenAsync");
            try
            {
                var getQuestionsFromTestTakenMessage = await this.HttpRequestFactory(String.Format(ClientUri.Instance.ApiGetQuestionsByTestTakenRoute, testResultId, lang));
                if (getQuestionsFromTestTakenMessage.IsSuccessStatusCode)
                {
                    // The payload is read as QuestionsByTestTakenResult rows and then mapped to
                    // Question objects. Question is the type that callers receive through
                    // IQuestion.
                    var result = await getQuestionsFromTestTakenMessage.Content.ReadAsAsync<IEnumerable<Entities.ComplexTypeAdapters.QuestionsByTestTakenResult>>();

                    // JSON to List<Question> mapping
                    var questionData = result.Select(qbttr => new
                    {
                        Id = (int)(qbttr.Id.HasValue ? qbttr.Id.Value : 0L),
                        App = qbttr.App,
                        Name = qbttr.Name,
                        Script = qbttr.Script,
                        Ver = qbttr.Ver.HasValue ? qbttr.Ver.Value : 0,
                        sampleDocsFolder = qbttr.SampleDocsFolder,
                        instructions = !qbttr.Instructions.IsBlank() ? XElement.Parse(qbttr.Instructions) : new XElement("Instructions"),
                        sampleDocs = !qbttr.SampleDocs.IsBlank() ? XElement.Parse(qbttr.SampleDocs) : new XElement("SampleDocs")
                    }).ToList();

                    var questions = new List<IQuestion>();

                    foreach (var q in questionData)
                    {
                        // XPoints gets the cleaned form of the instructions. Keywords are taken
                        // from the raw instruction string below, so the colour tags must still be
                        // present in q.instructions at that point.
                        var question = new Question(q.Id, q.App, q.Ver, q.Name, q.sampleDocsFolder, q.sampleDocs, q.Script)
                        {
                            XPoints = InstructionHelper.CleanInstructions(q.instructions)
                        };
                        var instructions = InstructionHelper.GetInstructionsString(q.instructions);
                        // Keywords are only collected when the instructions have some text. A
                        // question with blank instructions keeps no keywords.
                        if (!string.IsNullOrEmpty(instructions))
                        {
                            // Every value of EKeywordColor is queried. Adding a colour to the enum
                            // adds it here with no change to this code, as long as
                            // GetFontColorTagContent can handle it.
                            Enum.GetValues(typeof(EKeywordColor)).Cast<EKeywordColor>().ToList().ForEach(color =>
                            {
                                question.AddKeyWords(InstructionHelper.GetFontColorTagContent(instructions, color), color);
                            });
                        }
                        questions.Add(question);
                    }

                    this.LogExiting("GetQuestionsFromTestTakenAsync");
                    return new GetQuestionsFromTestTakenResponse(questions, this.MessageResponseFactory(true, "GetQuestionsFromTestTakenAsync"));
                }
            }
            catch (Exception ex)
            {
                this.LogException(testResultId + ", " + lang, ex, "GetQuestionsFromTestTakenAsync");
                // An exception returns code -1 with the exception message appended. A non-success
                // HTTP status falls through to the false response below. Callers can tell a
                // service fault from a refused request by this code.
                return new GetQuestionsFromTestTakenResponse(messageResponse: this.MessageResponseFactory((short)ServiceRequestStatusEnum.Error, "Service Error: An error was ocurred in GetQuestionsFromTestTakenAsync!" + ex.Message));
            }

            this.LogHttpRequestError(testResultId + ", " + lang, "GetQuestionsFromTestTakenAsync");
            // Reached only when the HTTP status was not a success. Exceptions return inside the
            // catch above.
            return new GetQuestionsFromTestTakenResponse(messageResponse: this.MessageResponseFactory(false, "GetQuestionsFromTestTakenAsync"));
        }

        /// <summary>
        /// Retrieves the Questions from TrialTest.
        /// </summary>
        /// <param name="testId">Test ID as <see cref="long"/> type.</param>
        /// <param name="lang">Language as <see cref="string"/> type.</param>
        /// <param name="xmlTestGuide">Test guide as <see cref="XElement"/> type.</param>
        /// <returns>Asynchronous task with the <see cref="GetQuestionsFromTrialTestResponse"/> result from the process.</returns>
        public async Task<GetQuestionsFromTrialTestResponse> GetQuestionsFromTrialTestAsync(long testId, string lang, XElement xmlTestGuide)
        {
            this.LogEntering("GetQuestionsFromTrialTestAsync");
            try
            {
                // The guide is passed to String.Format as a third argument and becomes part of the
                // route only if the route template has a {2} placeholder. String.Format uses its
                // ToString result, which is the XML text.
                var getQuestionsFromTrialTestMessage = await this.HttpRequestFactory(String.Format(ClientUri.Instance.ApiGetQuestionsByTrialTestRoute, testId, lang, xmlTestGuide));
                if (getQuestionsFromTrialTestMessage.IsSuccessStatusCode)
                {
                    var result = await getQuestionsFromTrialTestMessage.Content.ReadAsAsync<IEnumerable<Entities.ComplexTypeAdapters.QuestionsByTrialTestResult>>();

                    // JSON to List<Question> mapping
                    var questionData = result.ToList().Select(qbttr => new
                    {
                        Id = (int)(qbttr.Id.HasValue ? qbttr.Id.Value : 0L),
                        App = qbttr.App,
                        Name = qbttr.Name,
                        Script = qbttr.Script,
                        Ver = qbttr.Ver.HasValue ? qbttr.Ver.Value : 0,
                        sampleDocsFolder = qbttr.SampleDocsFolder,
                        instructions = !qbttr.Instructions.IsBlank() ? XElement.Parse(qbttr.Instructions) : new XElement("Instructions"),
                        sampleDocs = !qbttr.SampleDocs.IsBlank() ? XElement.Parse(qbttr.SampleDocs) : new XElement("SampleDocs")
                    }).ToList();

                    var questions = new List<IQuestion>();

                    foreach (var q in questionData)
                    {
                        var question = new Question(q.Id, q.App, q.Ver, q.Name, q.sampleDocsFolder, q.sampleDocs, q.Script)
                        {
                            XPoints = InstructionHelper.CleanInstructions(q.instructions)
                        };
                        var instructions = InstructionHelper.GetInstructionsString(q.instructions);
                        // As for tests taken, keywords are read only when the instruction string
                        // is not empty.
                        if (!string.IsNullOrEmpty(instructions))
                        {
                            Enum.GetValues(typeof(EKeywordColor)).Cast<EKeywordColor>().ToList().ForEach(color =>
                            {
                                question.AddKeyWords(InstructionHelper.GetFontColorTagContent(instructions, color), color);
                            });
                        }
                        questions.Add(question);
                    }

                    this.LogExiting("GetQuestionsFromTrialTestAsync");
                    return new GetQuestionsFromTrialTestResponse(questions, this.MessageResponseFactory(true, "GetQuestionsFromTrialTestAsync"));
                }
            }
            catch (Exception ex)
            {
                this.LogException(testId + ", " + lang, ex, "GetQuestionsFromTrialTestAsync");
                // Exceptions give code -1 plus the exception message. This differs from the
                // non-success path below.
                return new GetQuestionsFromTrialTestResponse(messageResponse: this.MessageResponseFactory((short)ServiceRequestStatusEnum.Error, "Service Error: An error was ocurred in GetQuestionsFromTrialTestAsync!" + ex.Message));
            }

            this.LogHttpRequestError(testId + ", " + lang, "GetQuestionsFromTrialTestAsync");
            // A non-success status returns code 0 with "UNSUCCESSFUL", not the false response the
            // other methods build.
            return new GetQuestionsFromTrialTestResponse(messageResponse: this.MessageResponseFactory(0, "UNSUCCESSFUL"));
        }

        /// <summary>
        /// Retrieves saved test as an asynchronous operation.
        /// </summary>
        /// <param name="practiceTestResultId">Practice test result ID as <see cref="long"/> type.</param>
        /// <param name="language">Language as <see cref="string"/> type.</param>
        /// <returns>Asynchronous task with the <see cref="XmlDataResponse"/> result from the process.</returns>
        public async Task<XmlDataResponse> GetSavedTestDataAsync(long practiceTestResultId, string language)
        {
            this.LogEntering("GetSavedTestDataAsync");
            try
            {
                // The result id and language fill the route template as {0} and {1}.
                var getSavedTestDataMessage = await this.HttpRequestFactory(String.Format(ClientUri.Instance.ApiGetSavedTestDataRoute, practiceTestResultId, language));
                if (getSavedTestDataMessage.IsSuccessStatusCode)
                {
                    var xml = await getSavedTestDataMessage.Content.ReadAsAsync<XElement>();
                    this.LogExiting("GetSavedTestDataAsync");
                    // This success path uses the overload that takes the code 1 instead of a
                    // message response built with true.
                    return this.XmlResponseFactory(xml, 1);
                }
            }
            catch (Exception ex)
            {
                this.LogException(practiceTestResultId + ", " + language, ex, "GetSavedTestDataAsync");
            }

            this.LogHttpRequestError(practiceTestResultId + ", " + language, "GetSavedTestDataAsync");
            // Reached after an exception or a non-success status. The XML is null in both cases.
            return this.XmlResponseFactory(null);
        }
        /// <summary>
        /// Get the saved test of a determinated student with language selected.
        /// </summary>
        /// <param name="studentId">Student ID as <see cref="long"/> type of the user test requested.</param>
        /// <param name="language">Language as <see cref="string"/> type of the saved test requested.</param>
        /// <returns>Asynchronous task with the <see cref="XmlDataResponse"/> result from the process.</returns>
        public async Task<XmlDataResponse> GetSavedTestsAsync(long studentId, string language)
        {
            this.LogEntering("GetSavedTestsAsync");
            try
            {
                var savedTestsMessage = await this.HttpRequestFactory(String.Format(ClientUri.Instance.ApiGetSavedTestRoute, studentId, language));
                if (savedTestsMessage.IsSuccessStatusCode)
                {
                    // The body is read as a bare XElement with no wrapper, unlike the trial test
                    // list.
                    var xml = await savedTestsMessage.Content.ReadAsAsync<XElement>();
                    this.LogExiting("GetSavedTestsAsync");
                    return this.XmlResponseFactory(
                        xml,
                        this.MessageResponseFactory(true, "GetSavedTestsAsync"));
                }
            }
            catch (Exception ex)
            {
                this.LogException((studentId + "," + language), ex, "GetSavedTestsAsync");
            }

            this.LogHttpRequestError(studentId + "," + language, "GetSavedTestsAsync");
            // Reached after an exception or a non-success status. The XML is null in both cases.
            return this.XmlResponseFactory(null);
        }
        /// <summary>
        /// Get the trial tests available with language selected.
        /// </summary>
        /// <param name="language">Language as <see cref="string"/> type of the saved test requested.</param>
        /// <returns>Asynchronous task with the <see cref="XmlDataResponse"/> result from the process.</returns>
        public async Task<XmlDataResponse> GetTrialTestsAsync(string language)
        {
            this.LogEntering("GetTrialTestsAsync");
            try
            {
                var trialTestsMessage = await this.HttpRequestFactory(String.Format(ClientUri.Instance.ApiGetTrialTestsRoute, language));
                if (trialTestsMessage.IsSuccessStatusCode)
                {
                    // The trial test list arrives wrapped in DataResultResponse, and only its Data
                    // is passed on.
                    var result = await trialTestsMessage.Content.ReadAsAsync<Entities.WebApiResponse.DataResultResponse>();

                    this.LogExiting("GetTrialTestsAsync");
                    return this.XmlResponseFactory(
                        result.Data,
                        this.MessageResponseFactory(true, "GetTrialTestsAsync"));
                }
            }
            catch (Exception ex)
            {
                this.LogException(language, ex, "GetTrialTestsAsync");
            }

            this.LogHttpRequestError(language, "GetTrialTestsAsync");
            // The failure result carries an explicit false message, so callers see both null XML
            // and Success false.
            return this.XmlResponseFactory(null, this.MessageResponseFactory(false, "GetTrialTestsAsync"));
        }

        /// <summary>
        /// Retrieves the Guide from TrialTest.
        /// </summary>
        /// <param name="testId">Test ID as <see cref="long"/> type.</param>
        /// <returns>Asynchronous task with the <see cref="XmlDataResponse"/> result from the process.</returns>
        public async Task<XmlDataResponse> GetXmlGuideFromTrialTestAsync(long testId)
        {
            this.LogEntering("GetXmlGuideFromTrialTestAsync");

            try
            {
                var guideMessage = await this.HttpRequestFactory(String.Format(ClientUri.Instance.ApiGetXmlGuideFromTrialTestRoute, testId));
                if (guideMessage.IsSuccessStatusCode)
                {
                    var xml = await guideMessage.Content.ReadAsAsync<XElement>();

                    this.LogExiting("GetXmlGuideFromTrialTestAsync");
                    return this.XmlResponseFactory(xml, this.MessageResponseFactory(true, "GetXmlGuideFromTrialTestAsync"));
                }
            }
            catch (Exception ex)
            {
                // The raw test id is passed to the logger instead of a formatted string.
                this.LogException(testId, ex, "GetXmlGuideFromTrialTestAsync");
                // Exceptions return code -1 with the exception message. A non-success status
                // returns the false response below.
                return this.XmlResponseFactory(null, this.MessageResponseFactory((short)ServiceRequestStatusEnum.Error, "Service Error: An error was ocurred in GetXmlGuideFromTrialTestAsync!"+ex.Message));
            }

            this.LogHttpRequestError(testId, "GetXmlGuideFromTrialTestAsync");
            return this.XmlResponseFactory(null, this.MessageResponseFactory(false, "GetXmlGuideFromTrialTestAsync"));
        }
        /// <summary>
        /// Get the Guide of a determined User Test ID.
        /// </summary>
        /// <param name="userTestId">User Test ID of interest as <see cref="long"/> type.</param>
        /// <returns>Asynchronous task with the <see cref="XmlDataResponse"/> result from the process.</returns>
        public async Task<XmlDataResponse> GetXmlGuideFromUserTestAsync(long userTestId)
        {
            this.LogEntering("GetXmlGuideFromUserTestAsync");
            try
            {
                // Only the user test id fills the route template.
                var guideMessage = await this.HttpRequestFactory(String.Format(ClientUri.Instance.ApiGetXmlGuideFromUserTestRoute, userTestId));
                if (guideMessage.IsSuccessStatusCode)
                {
                    var xml = await guideMessage.Content.ReadAsAsync<XElement>();

                    this.LogExiting("GetXmlGuideFromUserTestAsync");
                    return this.XmlResponseFactory(
                        xml,
                        this.MessageResponseFactory(true, "GetXmlGuideFromUserTestAsync"));
                }
            }
            catch (Exception ex)
            {
                this.LogException(userTestId, ex, "GetXmlGuideFromUserTestAsync");
            }

            this.LogHttpRequestError(userTestId, "GetXmlGuideFromUserTestAsync");
            // Reached after an exception or a non-success status. The XML is null and the message
            // is false.
            return this.XmlResponseFactory(null, this.MessageResponseFactory(false, "GetXmlGuideFromUserTestAsync"));
        }

        /// <summary>
        /// Run new test and return the XML of the result of the process.
        /// </summary>
        /// <param name="userId">User ID as <see cref="long"/> type of the user requesting
        /// the operation.</param>
        /// <param name="testId">Test ID as <see cref="long"/> type requested.</param>
        /// <param name="codeId">Code ID as <see cref="long"/> type requested.</param>
        /// <param name="lang">Language code as <see cref="string"/> type requested.</param>
        /// <param name="isAdaEnabled">is ADA enabled as <see cref="bool"/> type selection.</param>
        /// <returns>The task result as <see cref="Task"/>
        /// of type <see cref="XmlDataResponse"/></returns>
        public async Task<XmlDataResponse> RunNewTestAsync(long userId, long testId, long codeId, string lang, bool isAdaEnabled)
        {
            this.LogEntering("RunNewTestAsync");
            try
            {
                // Arguments fill the route template in the order user, test, code, language, ADA
                // flag. The flag is formatted through bool.ToString.
                var runTestMessage = await this.HttpRequestFactory(
                    String.Format(
                    ClientUri.Instance.ApiRunNewTestRoute,
                    userId, testId, codeId, lang, isAdaEnabled));
                if (runTestMessage.IsSuccessStatusCode)
                {
                    this.LogExiting("RunNewTestAsync");
                    // The whole XmlDataResponse is deserialized from the service as-is. Its
                    // success state and message are whatever the service sent, not built locally
                    // like in the other methods.
                    return await runTestMessage.Content.ReadAsAsync<XmlDataResponse>();
                }
            }
            catch (Exception ex)
            {
                // The ADA flag is left out of the logged arguments. Only user, test, code and
                // language are recorded.
                this.LogException(string.Format(
                    "{0}, {1}, {2}, {3}",
                    userId, testId, codeId, lang), ex, "RunNewTestAsync");
                // Exceptions return code -1 with the exception message. A non-success status falls
                // through to the false response below.
                return XmlResponseFactory(null, (short)ServiceRequestStatusEnum.Error, "Service Error: An error was ocurred in RunNewTestAsync!"+ex.Message);
            }

            this.LogHttpRequestError(string.Format(
                    "{0}, {1}, {2}, {3}",
                    userId, testId, codeId, lang), "RunNewTestAsync");
            return XmlResponseFactory(null, this.MessageResponseFactory(false, "RunNewTestAsync"));
        }

        /// <summary>
        /// Run Trial Test and return the XML of the result of the process.
        /// </summary>
        /// <param name="testId">Test ID as <see cref="long"/> type.</param>
        /// <param name="lang">Language as <see cref="string"/> type.</param>
        /// <returns>Asynchronous task with the <see cref="XmlDataResponse"/> result from the process</returns>
        public async Task<XmlDataResponse> RunTrialTestAsync(long testId, string lang)
        {
            this.LogEntering("RunTrialTestAsync");
            try
            {
                var trialTestMessage = await this.HttpRequestFactory(
                    String.Format(
                    ClientUri.Instance.ApiRunTrialTestRoute,
                    testId, lang));
                if (trialTestMessage.IsSuccessStatusCode)
                {
                    // The trial test start payload is read as a bare XElement and wrapped locally
                    // with a success message.
                    var xml = await trialTestMessage.Content.ReadAsAsync<XElement>();
                    this.LogExiting("RunTrialTestAsync");

                    return this.XmlResponseFactory(
                        xml,
                        this.MessageResponseFactory(true, "RunTrialTestAsync"));
                }
            }
            catch (Exception ex)
            {
                this.LogException(testId, ex, "RunTrialTestAsync");
                // Exceptions return code -1 with the exception message. A non-success status
                // returns the false response below.
                return this.XmlResponseFactory(null, (short)ServiceRequestStatusEnum.Error, "Service Error: An error was ocurred in RunTrialTestAsync!" + ex.Message);
            }

            this.LogHttpRequestError(testId, "RunTrialTestAsync");
            return this.XmlResponseFactory(null, this.MessageResponseFactory(false, "RunTrialTestAsync"));
        }
        /// <summary>
        /// Save the user test and return the result of the process
        /// </summary>
        /// <param name="userTest">UserTest as the <see cref="UserTest"/>
        /// information to save.</param>
        /// <returns>The result of the process as <see cref="Task"/>
        /// of type <see cref="ResponseMessage"/></returns>
        public async Task<ResponseMessage> SaveUserTestAsync(UserTest userTest)
        {
            this.LogEntering("SaveUserTestAsync");
            try
            {
                // The save body uses inProcess instead of statusScore and score, which is how it
                // differs from the complete request. The property names must match what the
                // service binds. A null Guide throws and is caught.
                var saveUserTestMessage = await this.HttpRequestFactory(
                    ClientUri.Instance.ApiSaveUserTestRoute,
                    new
                    {
                        userTestId = userTest.UserTestId,
                        hrs = userTest.Hrs,
                        min = userTest.Min,
                        sec = userTest.Sec,
                        currentQuestionId = userTest.CurrentQuestionId,
                        inProcess = userTest.InProcess,
                        guide = userTest.Guide.ToString()
                    });
                if (saveUserTestMessage.IsSuccessStatusCode)
                {
                    var result = await saveUserTestMessage.Content.ReadAsAsync<ResponseMessage>();
                    this.LogExiting("SaveUserTestAsync");

                    // Only Success and MessageSuccess from the service are passed on to the
                    // caller.
                    return MessageResponseFactory(result.Success, result.MessageSuccess);
                }
            }
            catch (Exception ex)
            {
                // The whole UserTest object goes to the logger, so what gets recorded depends on
                // how the logger formats it.
                this.LogException(userTest, ex, "SaveUserTestAsync");
            }

            // Shared failure path for exceptions and non-success statuses.
            this.LogHttpRequestError(userTest, "SaveUserTestAsync");
            return MessageResponseFactory(false, "SaveUserTestAsync");
        }
        /// <summary>
        /// Save user test as an asynchronous operation.
        /// </summary>
        /// <param name="usertestid">
        /// User Test ID of <see cref="long"/> type from the test being taken
        /// </param>
        /// <param name="hours">
        /// Hours taken of <see cref="int"/> type to finish the test
        /// </param>
        /// <param name="minutes">
        /// Minutes taken of <see cref="int"/> type to finish the test
        /// </param>
        /// <param name="seconds">
        /// Seconds taken of <see cref="int"/> type to finish the test
        /// </param>
        /// <param name="currentquestionid">
        /// Current Question ID of <see cref="long"/> type of the question being taken.
        /// </param>
        /// <param name="inprocess">In process of <see cref="int"/> type</param>
        /// <param name="guide">Guide of <see cref="XElement"/> type</param>
        /// <returns>The Task result contains a <see cref="ResponseMessage"/> of type <see cref="bool"/> Success</returns>
        public async Task<ResponseMessage> SaveUserTestAsync(long usertestid, int hours, int minutes, int seconds, long currentquestionid, int inprocess, XElement guide)
        {
            this.LogEntering("SaveUserTestAsync");

            try
            {
                // This must stay in step with the UserTest overload, using the same property names
                // and the guide serialized to its XML string.
                var saveUserTestMessage = await this.HttpRequestFactory(
                    ClientUri.Instance.ApiSaveUserTestRoute,
                    new
                    {
                        userTestId = usertestid,
                        hrs = hours,
                        min = minutes,
                        sec = seconds,
                        currentQuestionId = currentquestionid,
                        inProcess = inprocess,
                        guide = guide.ToString()
                    });
                if (saveUserTestMessage.IsSuccessStatusCode)
                {
                    var result = await saveUserTestMessage.Content.ReadAsAsync<ResponseMessage>();
                    this.LogExiting("SaveUserTestAsync");

                    return MessageResponseFactory(result.Success, result.MessageSuccess);
                }
            }
            catch (Exception ex)
            {
                // Only the literal "UserTest" is logged, not the argument values.
                this.LogException("UserTest", ex, "SaveUserTestAsync");
            }

            this.LogHttpRequestError("UserTest", "SaveUserTestAsync");
            return MessageResponseFactory(false, "SaveUserTestAsync");
        }

        #endregion Methods
    }
}
