using System;
using System.IO;
using RALBETO.Client.Common.Global;
using Xunit;

namespace RALBETO.Tests.Common
{
    /// <summary>
    /// One temporary place for the client's folders. Mono takes the user's application-data folder
    /// from XDG_CONFIG_HOME, and the PIA checks read windir; both are set here, before ClientPaths is
    /// first built. The user-chosen folders go through ClientPaths' own setters. The machine-wide
    /// root (CommonApplicationData, /usr/share under Mono) cannot be moved: it is removed again
    /// when the tests created it.
    /// </summary>
    public sealed class ClientEnvironment : IDisposable
    {
        private readonly bool _commonRootExisted;

        public ClientEnvironment()
        {
            Root = Path.Combine(Path.GetTempPath(), "ralbeto-common-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("windir", Path.Combine(Root, "windows"));

            _commonRootExisted = Directory.Exists(ClientPaths.Instance.CommonAppDataRoot);
            UseUserFolders();
        }

        public string Root { get; }

        public string Documents => Path.Combine(Root, "docs");

        public string Projects => Path.Combine(Root, "projects");

        /// <summary>Points the user-chosen template and project folders into the temporary root.</summary>
        public void UseUserFolders()
        {
            ClientPaths.Instance.SetUserSelectedDocumentsPath(Documents);
            ClientPaths.Instance.SetUserSelectedSavedProjectsPath(Projects);
        }

        public void Dispose()
        {
            TryDelete(Root);
            if (!_commonRootExisted) TryDelete(ClientPaths.Instance.CommonAppDataRoot);
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    [CollectionDefinition(Name)]
    public class ClientEnvironmentCollection : ICollectionFixture<ClientEnvironment>
    {
        public const string Name = "Client folders";
    }
}
