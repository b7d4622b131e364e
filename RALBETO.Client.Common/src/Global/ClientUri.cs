using System;
using System.Configuration;

namespace RALBETO.Client.Common.Global
{
    /// <summary>
    /// Addresses the client uses. The Api* routes are format strings relative to the appSettings
    /// WebApiBaseUri (no leading slash; the base ends in one), filled by the repositories with
    /// string.Format. The Uri*/Url* members are the web pages shown in the browser, built from the
    /// appSettings WebSiteBaseUri (ending in a slash; the live site when absent) and the ClientConstants
    /// folder names.
    /// </summary>
    public class ClientUri
    {
        private static readonly Lazy<ClientUri> Singleton = new Lazy<ClientUri>(() => new ClientUri());

        private ClientUri()
        {
        }

        public static ClientUri Instance => Singleton.Value;

        #region Web API routes (relative to WebApiBaseUri)

        /// <summary>
        /// Absolute, because the geo-IP repository resolves it against a host of its own: an
        /// absolute route overrides that host, so the lookup goes to the configured web API.
        /// </summary>
        public string ApiGeoIpRoute => (ConfigurationManager.AppSettings.Get("WebApiBaseUri") ?? "") + "GeoIp/Ip";

        public string ApiGetAuthenticateStudentRoute => "Authentication/Student";

        // {0}=studentId
        public string ApiGetActivatedCodesRoute => "AccessCode/Activated/{0}";
        // {0}=codeId {1}=userId {2}=lang
        public string ApiGetPracticeTestRoute => "AccessCode/PracticeTests/{0}/{1}?lang={2}";
        // {0}=access code (as typed) {1}=studentId {2}=lang; the code goes last in the query so
        // that '&' or '=' inside it stay part of its value
        public string ApiValidateAccessCodeRoute => "AccessCode/Validate/{1}?lang={2}&code={0}";

        // {0}=questionId {1}=lang
        public string ApiGetSampleDocumentsQuestionRoute => "Ralbeto/SampleDocuments/Question/{0}?lang={1}";
        // {0}=testId {1}=lang
        public string ApiGetSampleDocumentsTestRoute => "Ralbeto/SampleDocuments/Test/{0}?lang={1}";
        // {0}=studentId {1}=lang
        public string ApiGetStatisticsRoute => "Ralbeto/Statistics/{0}?lang={1}";
        // {0}=clientId {1}=clientVersion
        public string ApiSearchUpdatesRoute => "Ralbeto/Updates?clientId={0}&version={1}";
        public string ApiGetUserFeedbackCategories => "Ralbeto/FeedbackCategories";

        public string ApiCompleteUserTestRoute => "PracticeTest/Complete";
        public string ApiSaveUserTestRoute => "PracticeTest/Save";
        // {0}=testId {1}=lang
        public string ApiGetNoteRoute => "PracticeTest/Note/{0}?lang={1}";
        // {0}=userTestId {1}=lang
        public string ApiGetQuestionsByTestTakenRoute => "PracticeTest/Questions/TestTaken/{0}?lang={1}";
        // {0}=testId {1}=lang (the guide, {2}, is not sent in the address)
        public string ApiGetQuestionsByTrialTestRoute => "PracticeTest/Questions/Trial/{0}?lang={1}";
        // {0}=userTestId {1}=lang
        public string ApiGetSavedTestDataRoute => "PracticeTest/SavedTestData/{0}?lang={1}";
        // {0}=studentId {1}=lang
        public string ApiGetSavedTestRoute => "PracticeTest/SavedTests/{0}?lang={1}";
        // {0}=lang
        public string ApiGetTrialTestsRoute => "PracticeTest/TrialTests?lang={0}";
        // {0}=testId
        public string ApiGetXmlGuideFromTrialTestRoute => "PracticeTest/Guide/Trial/{0}";
        // {0}=userTestId
        public string ApiGetXmlGuideFromUserTestRoute => "PracticeTest/Guide/UserTest/{0}";
        // {0}=userId {1}=testId {2}=codeId {3}=lang {4}=ADA (True/False)
        public string ApiRunNewTestRoute => "PracticeTest/RunNew/{0}/{1}/{2}?lang={3}&ada={4}";
        // {0}=testId {1}=lang
        public string ApiRunTrialTestRoute => "PracticeTest/RunTrial/{0}?lang={1}";

        #endregion

        #region Validation tool service routes (relative to WebApiBaseUri)

        private const string VT = ClientConstants.VTOOL_SERVICES_DIRECTORY_NAME;

        public string ApiVToolAuthenticateTesterRoute => VT + "Tester/Authenticate";
        public string ApiVToolValidateCanUpdateRoute => VT + "Tester/CanUpdate";
        public string ApiVToolCulturesRoute => VT + "Cultures";
        public string ApiVToolCategoriesRoute => VT + "Categories";
        // {0}=categoryId
        public string ApiVToolProductsRoute => VT + "Products/{0}";
        // {0}=productId {1}=modeId
        public string ApiVToolTestsRoute => VT + "Tests/{0}/{1}";
        // {0}=practiceTestId
        public string ApiVToolTestTypeRoute => VT + "TestType/{0}";
        // {0}=practiceTestId {1}=lang
        public string ApiVToolQuestionNamesRoute => VT + "QuestionNames/{0}?lang={1}";
        // {0}=questionId {1}=languageId
        public string ApiVToolQuestionInfoRoute => VT + "QuestionInfo/{0}/{1}";
        // {0}=testId {1}=lang
        public string ApiVToolRunTestRoute => VT + "RunTest/{0}?lang={1}";
        // {0}=testId {1}=lang; POST body: the guide XML text
        public string ApiVToolQuestionsFromGuideRoute => VT + "QuestionsFromGuide/{0}?lang={1}";
        // {0}=testId; POST body: the guide XML text
        public string ApiVToolGuideFromUserTestRoute => VT + "GuideFromUserTest/{0}";
        public string ApiVToolUpdateScriptRoute => VT + "UpdateScript/Live";
        public string ApiVToolUpdateScriptMirrorRoute => VT + "UpdateScript/Mirror";

        #endregion

        #region Web pages

        private static string SiteBase => ConfigurationManager.AppSettings.Get("WebSiteBaseUri") ?? ClientConstants.LIVE_BASE_URI;
        private static string SITE => SiteBase + "ObviVan4/";
        private static string VTOOL_SITE => SiteBase + ClientConstants.VTOOL_SITE_DIRECTORY_NAME;

        public string UriSigninUp => SITE + "SignUp.aspx";
        public string UriForgotPass => SITE + "ForgotPassword.aspx";
        public string UriHome => ClientConstants.LIVE_BASE_URI;
        public string UriObviVanSupportPage => SITE + "Support.aspx";
        public string UriHelp => SITE + "Help.aspx";
        // followed by ?cuid=&cpass=&ctrid=
        public string UriStudentReport => SITE + "StudentReport.aspx";

        // {0}=id {1}=lang
        public string UriTestHelpBrowser => SITE + "QuestionHelp.aspx?qid={0}&lang={1}";
        public string UriProjectResultsBrowser => SITE + "ProjectResults.aspx?id={0}&lang={1}";
        public string UriTestResultsBrowser => SITE + "TestResults.aspx?id={0}&lang={1}";
        public string UriProjectInstructions => SITE + "ProjectInstructions.aspx?tid={0}&lang={1}";
        public string UriProjectInstructionsV2 => SITE + "ProjectInstructionsV2.aspx?tid={0}&lang={1}";
        public string UriProjectInstructionsVTool => VTOOL_SITE + "ProjectInstructions.aspx?tid={0}&lang={1}";
        public string UriProjectInstructionsV2VTool => VTOOL_SITE + "ProjectInstructionsV2.aspx?tid={0}&lang={1}";

        // {0}=language prefix
        public string UriTestTipsBrowser => SITE + "Tips/{0}/TestTips.html";
        public string UriProjectTipsBrowser => SITE + "Tips/{0}/ProjectTips.html";
        public string UriProjectTipsBrowserVt => VTOOL_SITE + "Tips/{0}/ProjectTips.html";
        public string UrlTestTipsV2 => SITE + "Tips/{0}/TestTipsV2.html";
        public string UrlTestTipsV2Vt => VTOOL_SITE + "Tips/{0}/TestTipsV2.html";

        // followed by ?hlp=&qid=&pfx=
        public string UriVToolGetInstructions => VTOOL_SITE + "GetInstructions.aspx";

        #endregion
    }
}
