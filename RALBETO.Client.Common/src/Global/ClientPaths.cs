using System;
using System.IO;

namespace RALBETO.Client.Common.Global
{
    /// <summary>
    /// Every folder and file the client uses. Machine-wide data (configuration, logs, proxy setup,
    /// the sample-document archive) lives under CommonApplicationData\ObviVanRALBETO4, the user's
    /// settings under ApplicationData\ObviVanRALBETO4. Test templates and saved projects go to the
    /// folders the user picked (persisted by FileIoHelper), by default the user's documents.
    /// </summary>
    public class ClientPaths
    {
        private static readonly Lazy<ClientPaths> Singleton = new Lazy<ClientPaths>(() => new ClientPaths());

        private ClientPaths()
        {
            CommonAppDataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                             ClientConstants.OBVIVAN_ROOT_DIRECTORY_NAME);
            AppDataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                       ClientConstants.OBVIVAN_ROOT_DIRECTORY_NAME);
            EnvDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            EnvDeployBase = AppDomain.CurrentDomain.BaseDirectory;
            SampleDocumentsUpdatable = EnvDocuments;
            SavedProjectsUpdatable = EnvDocuments;
        }

        public static ClientPaths Instance
        {
            get { return Singleton.Value; }
        }

        public string CommonAppDataRoot { get; private set; }

        public string ConfigurationDirectoryCommon
        {
            get { return Path.Combine(CommonAppDataRoot, ClientConstants.CONFIGURATION_SETTINGS_DIRECTORY_NAME); }
        }

        public string LogsOutputDirectory
        {
            get { return Path.Combine(CommonAppDataRoot, ClientConstants.LOG_OUTPUT_DIRECTORY_NAME); }
        }

        // The log configuration ships beside the executable.
        public string LogConfigurationFile
        {
            get { return Path.Combine(EnvDeployBase, ClientConstants.LOG_CONFIGURATION_FILE_NAME_WITHEXT); }
        }

        public string ProxySetupDirectory
        {
            get { return Path.Combine(CommonAppDataRoot, ClientConstants.SETUP_PROXY_DIRECTORY_NAME); }
        }

        public string ProxySetupFile
        {
            get { return Path.Combine(ProxySetupDirectory, ClientConstants.PROXY_FILE_NAME); }
        }

        public string AppDataRoot { get; private set; }

        public string SystemSettingsDirectory
        {
            get { return Path.Combine(AppDataRoot, ClientConstants.SYSTEM_SETTINGS_DIRECTORY_NAME); }
        }

        public string UserSettingsDirectory
        {
            get { return Path.Combine(AppDataRoot, ClientConstants.USER_SETTINGS_DIRECTORY_NAME); }
        }

        public string UserConfigurationFilePath
        {
            get { return Path.Combine(UserSettingsDirectory, ClientConstants.USER_CONFIGURATION_FILE_NAME_WITHEXT); }
        }

        public string OutlookConfigurationDirectory
        {
            get { return Path.Combine(AppDataRoot, ClientConstants.OUTLOOK_2010_CONFIGURATION_DIRECTORY_NAME); }
        }

        /// <summary>The user's documents folder, the default for templates and saved projects.</summary>
        public string EnvDocuments { get; private set; }

        /// <summary>The folder the client runs from.</summary>
        public string EnvDeployBase { get; private set; }

        /// <summary>Folder chosen for test templates; the templates go to its ObviVanTemplates subfolder.</summary>
        public string SampleDocumentsUpdatable { get; private set; }

        /// <summary>Folder chosen for saved projects; they go to its GSavedProjects subfolder.</summary>
        public string SavedProjectsUpdatable { get; private set; }

        /// <summary>Where a test's sample documents are copied for the user to work on.</summary>
        public string MySampleDocumentsRoot
        {
            get { return Path.Combine(SampleDocumentsUpdatable, ClientConstants.SAMPLE_DOCS_ROOT_DIRECTORY_NAME); }
        }

        public string MySavedProjectsRoot
        {
            get { return Path.Combine(SavedProjectsUpdatable, ClientConstants.OBVIVAN_SAVED_PROJECTS_DIRECTORY_NAME); }
        }

        public string GetOutlookLanguagePath(string lang)
        {
            return Path.Combine(OutlookConfigurationDirectory, lang);
        }

        /// <summary>The downloaded sample-document archive of one language (machine-wide).</summary>
        public string GetSampleDocsLanguagePathBuild(string langPrefix)
        {
            return Path.Combine(CommonAppDataRoot, ClientConstants.SAMPLE_DOCS_ROOT_DIRECTORY_NAME, langPrefix);
        }

        public void SetUserSelectedDocumentsPath(string path)
        {
            SampleDocumentsUpdatable = path;
        }

        public void SetUserSelectedSavedProjectsPath(string path)
        {
            SavedProjectsUpdatable = path;
        }
    }
}
