/*
 * Checks how FileIoHelper reads and writes the user configuration XML at
 * ClientPaths.UserConfigurationFilePath. Loading fills ClientSettings and ClientPaths, the Persist
 * calls write single changes back, a first start writes a default file, calls made together keep
 * every change, and a cut-off file is reported as not loaded. The Persist calls return nothing to
 * wait on, so WaitFor polls the file until a condition holds. Settings and paths are process-wide,
 * so the tests restore the language, the RTL flag and the user folders in finally blocks, and the
 * cut-off file is replaced by a well-formed one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using Xunit;

namespace RALBETO.Tests.Common
{
    [Collection(ClientEnvironmentCollection.Name)]
    public class UserConfigurationTests
    {
        private readonly ClientEnvironment _env;

        public UserConfigurationTests(ClientEnvironment env)
        {
            _env = env;
        }

        [Fact]
        public void LoadUserConfigSettings_ReadsTheFileAndPersistCallsWriteItBack()
        {
            // The folders the configuration will choose. ClientPaths is expected to append its own
            // subfolders, ObviVanTemplates and GSavedProjects.
            var chosenDocs = Path.Combine(_env.Root, "chosen-docs");
            var chosenProjects = Path.Combine(_env.Root, "chosen-projects");
            // Another test deletes this folder, and Save needs it to exist.
            Directory.CreateDirectory(ClientPaths.Instance.UserSettingsDirectory);
            // Directory entries are found by their name attribute: MyDocuments for the templates
            // and GSavedProjects for the projects.
            new XElement("ObviVanUserConfigurationExtension",
                new XElement("Directories",
                    new XElement("Directory", new XAttribute("name", "GSavedProjects"), new XAttribute("path", chosenProjects)),
                    new XElement("Directory", new XAttribute("name", "MyDocuments"), new XAttribute("path", chosenDocs))),
                new XElement("UICulture", "es-ES"),
                new XElement("UIRTL", "true"),
                new XElement("DefaultAppTheme", "BaseDark"),
                new XElement("DefaultAccentColor", "Green")).Save(ClientPaths.Instance.UserConfigurationFilePath);

            try
            {
                Assert.True(FileIoHelper.LoadUserConfigSettings());

                Assert.Equal("es-ES", ClientSettings.Instance.Language);
                Assert.True(ClientSettings.Instance.IsRtl());
                Assert.Equal("BaseDark", ClientSettings.Instance.CurrentAppThemeName);
                // BaseDark is expected to count as a dark theme.
                Assert.True(ClientSettings.Instance.IsDarkTheme);
                Assert.Equal("Green", ClientSettings.Instance.CurrentAccentColorName);
                // For example, chosen-docs becomes chosen-docs/ObviVanTemplates under the loaded
                // configuration.
                Assert.Equal(Path.Combine(chosenDocs, "ObviVanTemplates"), ClientPaths.Instance.MySampleDocumentsRoot);
                Assert.Equal(Path.Combine(chosenProjects, "GSavedProjects"), ClientPaths.Instance.MySavedProjectsRoot);

                // The Persist* calls are fire-and-forget (async void): wait for the file to change.
                var otherDocs = Path.Combine(_env.Root, "other-docs");
                FileIoHelper.PersistUserAppThemeAsync("BaseLight");
                WaitFor(c => (string)c.Element("DefaultAppTheme") == "BaseLight");
                FileIoHelper.PersistUserAccentColorAsync("Blue");
                WaitFor(c => (string)c.Element("DefaultAccentColor") == "Blue");
                // Only the templates folder is passed, as a named argument.
                FileIoHelper.PersistUserSelectedDirectoryAsync(obvivanTemplatesDirectory: otherDocs);
                var config = WaitFor(c => c.Element("Directories").Elements("Directory")
                                           .Any(d => (string)d.Attribute("name") == "MyDocuments" && (string)d.Attribute("path") == otherDocs));

                // The MyDocuments entry is updated rather than added, so there are still two
                // entries.
                Assert.Equal(2, config.Element("Directories").Elements("Directory").Count());
                // SampleDocumentsUpdatable holds the chosen path as given, without the
                // ObviVanTemplates subfolder that MySampleDocumentsRoot gets.
                Assert.Equal(otherDocs, ClientPaths.Instance.SampleDocumentsUpdatable);
            }
            finally
            {
                // These settings are process-wide, so the loaded Spanish, right-to-left state must
                // not reach later tests.
                ClientSettings.Instance.SetLanguage("en-US");
                ClientSettings.Instance.SetRtl(false);
                _env.UseUserFolders();
            }
        }

        [Fact]
        public void LoadUserConfigSettings_FirstStartWritesTheFileBeforeTheUserFolderExists()
        {
            // With no folder and no file, the load below runs as a first start.
            if (Directory.Exists(ClientPaths.Instance.UserSettingsDirectory))
                Directory.Delete(ClientPaths.Instance.UserSettingsDirectory, true);

            // A first start with no file still counts as loaded.
            Assert.True(FileIoHelper.LoadUserConfigSettings());

            // The default file carries the current language, expected to be en-US, and the current
            // theme name.
            var config = WaitFor(c => (string)c.Element("UICulture") == "en-US");
            Assert.Equal(ClientSettings.Instance.CurrentAppThemeName, (string)config.Element("DefaultAppTheme"));
        }

        [Fact]
        public void PersistCalls_MadeTogetherKeepEveryChange()
        {
            var chosenDocs = Path.Combine(_env.Root, "together-docs");
            Directory.CreateDirectory(ClientPaths.Instance.UserSettingsDirectory);
            // Starting values that differ from every value the loop writes, so each change shows
            // in the file.
            new XElement("ObviVanUserConfigurationExtension", new XElement("Directories"),
                new XElement("DefaultAppTheme", "BaseLight"), new XElement("DefaultAccentColor", "Blue")).Save(ClientPaths.Instance.UserConfigurationFilePath);

            try
            {
                // As when the options are accepted: the folders, then the theme and the accent; a few times over,
                // since the three run side by side.
                for (var i = 0; i < 5; i++)
                {
                    // The three calls are made without waiting between them. The wait checks all
                    // three values of this round, so if one write overwrote another's change, the
                    // wait times out. For i=2 it expects BaseDark2, Red2 and together-docs2.
                    FileIoHelper.PersistUserSelectedDirectoryAsync(obvivanTemplatesDirectory: chosenDocs + i);
                    FileIoHelper.PersistUserAppThemeAsync("BaseDark" + i);
                    FileIoHelper.PersistUserAccentColorAsync("Red" + i);

                    WaitFor(c => (string)c.Element("DefaultAppTheme") == "BaseDark" + i && (string)c.Element("DefaultAccentColor") == "Red" + i &&
                                 c.Element("Directories").Elements("Directory").Any(d => (string)d.Attribute("path") == chosenDocs + i));
                }
            }
            finally
            {
                _env.UseUserFolders();
            }
        }

        [Fact]
        public void LoadUserConfigSettings_ReportsACutOffFileAsNotLoaded()
        {
            Directory.CreateDirectory(ClientPaths.Instance.UserSettingsDirectory);
            // The text stops in the middle of an element, so it cannot be parsed as XML.
            File.WriteAllText(ClientPaths.Instance.UserConfigurationFilePath, "<ObviVanUserConfigurationExtension><UICulture>es-");

            try
            {
                // A malformed file gives false rather than an exception.
                Assert.False(FileIoHelper.LoadUserConfigSettings());
            }
            finally
            {
                // The tests that follow find a well-formed file again.
                new XElement("ObviVanUserConfigurationExtension", new XElement("Directories")).Save(ClientPaths.Instance.UserConfigurationFilePath);
            }
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart, for about five seconds. An IOException or
        /// XmlException from a file still being written counts as "not yet". It returns the element
        /// that met the condition so the caller can check more, and throws TimeoutException when
        /// the time runs out.
        /// </summary>
        private static XElement WaitFor(Func<XElement, bool> condition)
        {
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    var config = ClientEnvironment.LoadShared(ClientPaths.Instance.UserConfigurationFilePath);
                    if (condition(config)) return config;
                }
                catch (IOException)
                {
                }
                catch (System.Xml.XmlException)
                {
                }

                Thread.Sleep(50);
            }

            throw new TimeoutException("The user configuration file was not updated.");
        }
    }
}
