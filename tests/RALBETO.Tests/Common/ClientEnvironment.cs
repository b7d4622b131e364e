using System;
using System.IO;
using System.Xml.Linq;
using RALBETO.Client.Common.Global;
using Xunit;

namespace RALBETO.Tests.Common
{
    /// <summary>
    /// One temporary place for the client's folders (the user's application-data folder is moved for
    /// the whole run, see TestRun). The PIA checks read windir, set here. The user-chosen folders go
    /// through ClientPaths' own setters. The machine-wide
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
            Environment.SetEnvironmentVariable("windir", Path.Combine(Root, "windows"));

            _commonRootExisted = Directory.Exists(ClientPaths.Instance.CommonAppDataRoot);
            UseUserFolders();
        }

        public string Root { get; }

        /// <summary>Points the user-chosen template and project folders into the temporary root.</summary>
        public void UseUserFolders()
        {
            ClientPaths.Instance.SetUserSelectedDocumentsPath(Path.Combine(Root, "docs"));
            ClientPaths.Instance.SetUserSelectedSavedProjectsPath(Path.Combine(Root, "projects"));
        }

        /// <summary>
        /// Reads an XML file without keeping the client's background writers out (Mono enforces share modes).
        /// </summary>
        public static XElement LoadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return XElement.Load(stream);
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
