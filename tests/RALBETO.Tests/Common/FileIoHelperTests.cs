/*
 * Exercises FileIoHelper inside the temporary client folders of the shared ClientEnvironment
 * fixture. The tests write the proxy file, create the client's folder tree, copy sample documents
 * while one source file is held open, and copy a folder. The constructor points the user-chosen
 * folders back into the fixture for every test, because other tests that share the fixture load
 * configurations that move them. The test that sets off the background configuration write waits
 * for it, so it cannot land during a later test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using Xunit;

namespace RALBETO.Tests.Common
{
    [Collection(ClientEnvironmentCollection.Name)]
    public class FileIoHelperTests
    {
        private readonly ClientEnvironment _env;

        public FileIoHelperTests(ClientEnvironment env)
        {
            _env = env;
            // Runs for each test, because xUnit builds a new class instance per test.
            env.UseUserFolders();
        }

        [Fact]
        public void PersistProxyFile_WritesTheEncryptedSettingsThatDecryptStringReadsBack()
        {
            const string settings = "useProxy=1;ip=127.0.0.1;port=3128;user=señor";

            // The caller encrypts. The file is expected to differ from the plain text, and
            // DecryptString of its content must give the original back.
            FileIoHelper.PersistProxyFile(Encryption.EncryptString(settings));

            var stored = File.ReadAllText(ClientPaths.Instance.ProxySetupFile);
            Assert.NotEqual(settings, stored);
            Assert.Equal(settings, Encryption.DecryptString(stored));
        }

        [Fact]
        public async Task EnsureDirectories_CreatesTheClientTree()
        {
            // The result names the folders that could not be made, so an empty string counts as
            // full success.
            var failed = await FileIoHelper.EnsureDirectories();

            Assert.Equal("", failed);
            foreach (var dir in new[]
                     {
                         ClientPaths.Instance.CommonAppDataRoot, ClientPaths.Instance.ConfigurationDirectoryCommon,
                         ClientPaths.Instance.LogsOutputDirectory, ClientPaths.Instance.AppDataRoot,
                         ClientPaths.Instance.SystemSettingsDirectory, ClientPaths.Instance.UserSettingsDirectory,
                         ClientPaths.Instance.OutlookConfigurationDirectory,
                         ClientPaths.Instance.GetOutlookLanguagePath(ClientSettings.Instance.Language)
                     })
            {
                Assert.True(Directory.Exists(dir), dir);
            }

            // The user configuration file is written in the background (async void): wait for it, so that
            // it does not land in the middle of a later test.
            for (var i = 0; i < 100 && !IsLoadable(ClientPaths.Instance.UserConfigurationFilePath); i++)
                await Task.Delay(50);
            // After at most 100 polls 50 ms apart, about five seconds, the file must exist with
            // its expected root element.
            Assert.True(IsLoadable(ClientPaths.Instance.UserConfigurationFilePath));
        }

        /// <summary>
        /// Gives true only when the file parses with root ObviVanUserConfigurationExtension. A
        /// missing, locked or half-written file makes the load throw, and that counts as false.
        /// </summary>
        private static bool IsLoadable(string file)
        {
            try
            {
                return ClientEnvironment.LoadShared(file).Name == "ObviVanUserConfigurationExtension";
            }
            catch (Exception)
            {
                return false;
            }
        }

        [Fact]
        public async Task CopyFilesAsync_AnswersOnceTheDocumentsAreCopied_AndDeletingTheContentsEmptiesTheFolder()
        {
            // The sources sit under archive/en-US/Letters, and the list names them by relative
            // path with '/' separators.
            var archive = Path.Combine(_env.Root, "archive", "en-US");
            Directory.CreateDirectory(Path.Combine(archive, "Letters"));
            var files = new List<string>();
            for (var i = 0; i < 20; i++)
            {
                // 20 files of 64 KiB each, so that the copied sizes can be checked one by one.
                File.WriteAllBytes(Path.Combine(archive, "Letters", $"doc{i}.docx"), new byte[64 * 1024]);
                files.Add($"Letters/doc{i}.docx");
            }

            // The reader opens doc0.docx with FileShare.Read, so the copy can succeed only if it
            // opens that source for reading alone.
            bool copied;
            // One document is open in another reader meanwhile.
            using (new FileStream(Path.Combine(archive, "Letters", "doc0.docx"), FileMode.Open, FileAccess.Read, FileShare.Read))
                copied = await FileIoHelper.CopyFilesAsync(archive, files, ClientPaths.Instance.MySampleDocumentsRoot);

            Assert.True(copied);
            foreach (var file in files)
            {
                // The copies land flat in MySampleDocumentsRoot: only the file name is kept, not
                // the Letters subfolder.
                var copy = new FileInfo(Path.Combine(ClientPaths.Instance.MySampleDocumentsRoot, Path.GetFileName(file)));
                Assert.True(copy.Exists, copy.FullName);
                Assert.Equal(64 * 1024, copy.Length);
            }

            Assert.True(await FileIoHelper.DeleteSampleDocsUserDirectoryContentsAsync());
            // Only files at the top of the folder are checked; subfolders are not looked at.
            Assert.Empty(Directory.GetFiles(ClientPaths.Instance.MySampleDocumentsRoot));
        }

        [Fact]
        public async Task CopyDirectoryAsync_CopiesAFileThatAnotherReaderHasOpen()
        {
            var source = Path.Combine(_env.Root, "folder-source");
            var destination = Path.Combine(_env.Root, "folder-copy");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "letter.docx"), "letter");

            // The open handle shares reading only, which is the case this test checks.
            using (new FileStream(Path.Combine(source, "letter.docx"), FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(await FileIoHelper.CopyDirectoryAsync(source, destination));

            Assert.Equal("letter", File.ReadAllText(Path.Combine(destination, "letter.docx")));
        }
    }
}
