/*
 * Holds compile-time string constants shared by the client: folder and file names, base web
 * addresses and sub-paths, Office application titles, Visual Basic source fragments and messages
 * for dynamic question scripts, and XML element names for the user configuration extension. Every
 * member is const, so its value is copied into each referencing assembly when that assembly is
 * built, and a changed value reaches those callers only after they are rebuilt. XmlConstants takes
 * one of its values from ClientConstants, which ties the two classes together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALBETO.Client.Common.Global
{
    public static class ClientConstants
    {
        public const string OBVIVAN_ROOT_DIRECTORY_NAME = "ObviVanRALBETO4";
        public const string SYSTEM_SETTINGS_DIRECTORY_NAME = "GMxSysFls";
        public const string USER_SETTINGS_DIRECTORY_NAME = "GMxUsrFls";

        public const string CONFIGURATION_SETTINGS_DIRECTORY_NAME = "Configuration";

        public const string OBVIVAN_SAVED_PROJECTS_DIRECTORY_NAME = "GSavedProjects";

        public const string OFFLINE_DIRECTORY_NAME = "Offline";
        public const string OFFLINE_DATA_DIRECTORY_NAME = "Data";
        /// <summary>
        /// These database file names spell out their extension, so they stay the same if
        /// OBVIVAN_FILE_EXTENSION below is changed.
        /// </summary>
        public const string OFFLINE_USERSTORE_DB_FILENAME = "UserStore.gmx";
        public const string OFFLINE_CONTENTSTORE_DB_FILENAME = "ContentStore.gmx";

        [Obsolete("This was from client 1 version")]
        public const string OBVIVAN_SAVED_PROJECTS_V1_ROOT_DIRECTORY_NAME = "GProjectResources";
        public const string OUTLOOK_2010_CONFIGURATION_DIRECTORY_NAME = "OuGmx10";
        public const string SAMPLE_DOCS_ROOT_DIRECTORY_NAME = "ObviVanTemplates";
        public const string SETUP_PROXY_DIRECTORY_NAME = "SetupProxy";

        /// <summary>
        /// Stored without a leading dot, so a separator must be added when joining it to a base
        /// name: "UserStore" + "." + this value gives "UserStore.gmx".
        /// </summary>
        public const string OBVIVAN_FILE_EXTENSION = "gmx";

        public const string PROXY_FILE_NAME = "Proxy";
        /// <summary>
        /// Names ending in WITHEXT already include their extension, while PROXY_FILE_NAME above has
        /// none.
        /// </summary>
        public const string LOG_CONFIGURATION_FILE_NAME_WITHEXT = "log4net.config";
        public const string USER_CONFIGURATION_FILE_NAME_WITHEXT = "GmxUsrConfigExt.xml";

        /// <summary>
        /// Each base address ends with a slash, and each sub-path below ends with one but has no
        /// leading slash, so base + sub-path + resource joins with no doubled or missing separator.
        /// </summary>
        public const string MIRROR_BASE_URI = "http://mirror.testportal.example/";
        public const string VTOOL_SERVICES_DIRECTORY_NAME = "ObviVanTWS4/";
        public const string VTOOL_SITE_DIRECTORY_NAME = "ObviVanClientQuestions/";
        public const string LIVE_BASE_URI = "http://www.testportal.example/";
        public const string LIVE2_BASE_URI = "http://www2.testportal.example/";
        public const string LOCALHOST_BASE_URI = "http://localhost/";
        public const string LOG_OUTPUT_DIRECTORY_NAME = "Logs";

        /// <summary>
        /// These are full product titles; the TXT_ constants below give short forms for four of
        /// them, with none for Outlook.
        /// </summary>
        public const string APP_ACCESS = "Microsoft Office Access";
        public const string APP_EXCEL = "Microsoft Office Excel";
        public const string APP_OUTLOOK = "Microsoft Office Outlook";
        public const string APP_POWER_POINT = "Microsoft Office PowerPoint";
        public const string APP_WORD = "Microsoft Office Word";

        #region Dynamic Scripts
        public const string CLASS_NAME = "DynamicQuestion";
        /// <summary>
        /// Begins with an apostrophe, which starts a comment in Visual Basic, so this text is inert
        /// inside VB source.
        /// </summary>
        public const string CODE_COMMENT = "'Validation Code --------------------------------->>>";
        /// <summary>
        /// Equals NAMESPACE_NAME, a dot, then CLASS_NAME, but all three are separate literals, so
        /// renaming either part means editing this string to match.
        /// </summary>
        public const string DYNAMIC_OBJECT_REFERENCE = "ObviVan.Dynamic.Validations.DynamicQuestion";
        public const string FUNCTION_VALIDATE_QUESTION = "ValidateQuestion";
        /// <summary>
        /// Visual Basic syntax for a variable-length Object array parameter named Parameters.
        /// </summary>
        public const string FUNCTIONS_PARAMS = "ByVal ParamArray Parameters As Object()";
        public const string KEY_SCRIPTS = "DefaultSourceScriptPath";
        public const string KEY_TEMPLATES = "DefaultSourceTempPath";
        public const string MSG_COPY_TEMPS = "The templates have been copied successfully";
        public const string MSG_DELETED_TEMPS = "The templates have been deleted successfully";
        public const string MSG_NO_DELETED_TEMPS = "Templates are not properly removed, Please try again";
        public const string MSG_VIEW_ASSEMBLY_CODE = "Viewer VToolAssembly code";
        public const string MSG_VIEW_ERROR_LIST = "Viewer Error List";
        public const string MSG_VIEW_NOTHING = "Nothing to show";
        public const string MSG_VIEW_SOURCE_CODE = "Viewer Source code";
        public const string NAMESPACE_NAME = "ObviVan.Dynamic.Validations";
        public const string SETTING_FILE = "CompilerSettingsPath.xml";
        public const string TXT_ACCESS = "Access";
        public const string TXT_APP_TITLE = "Compiler";
        public const string TXT_CORRECT_COMPILE = "Correct compilation...";
        public const string TXT_EXCEL = "Excel";
        public const string TXT_NO_APP_SELECTED = "No application selected";
        public const string TXT_NO_SCRIPT_SELECTED = "No question script selected";
        public const string TXT_POWER_POINT = "PowerPoint";
        public const string TXT_TESTING = "Testing";
        public const string TXT_TRAINING = "Training";
        public const string TXT_WORD = "Word";
        #endregion Dynamic Scripts
    }

    public static class XmlConstants
    {
        public const string ELEMENT_USER_CONFIGURATION_ROOT = "ObviVanUserConfigurationExtension";
        public const string ELEMENT_USER_CONFIGURATION_DIRECTORIES = "Directories";
        public const string ELEMENT_USER_CONFIGURATION_DIRECTORY = "Directory";
        public const string ELEMENT_USER_CONFIGURATION_UICULTURE = "UICulture";
        public const string ELEMENT_USER_CONFIGURATION_ISRTL = "UIRTL";
        public const string ELEMENT_USER_CONFIGURATION_APPTHEME = "DefaultAppTheme";
        public const string ELEMENT_USER_CONFIGURATION_ACCENTCOLOR = "DefaultAccentColor";
        
        /// <summary>
        /// Reuses the saved-projects directory constant, so renaming that folder name also changes
        /// this attribute name.
        /// </summary>
        public const string ATTRIBUTE_SAVED_PROJECTS_DIRECTORY_NAME = ClientConstants.OBVIVAN_SAVED_PROJECTS_DIRECTORY_NAME;
        public const string ATTRIBUTE_TEMP_SAMPLE_DOCUMENTS_DIRECTORY_NAME = "MyDocuments";
    }
}
