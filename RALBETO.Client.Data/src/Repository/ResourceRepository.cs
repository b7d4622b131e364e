using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Handlers;

namespace RALBETO.Client.Data.Repository
{
    /// <summary>
    /// Downloads document files over its own lazily created HttpClient instead of the shared
    /// wrappers that RepositoryBase uses. It repeats that class's logging helpers because it does
    /// not derive from it.
    /// </summary>
    public class ResourceRepository
    {
        private HttpClient _httpClient;
        protected const string ENTER_LOG_MESSAGE_FORMAT = "+ + + Entering {0} -----------------------";
        protected const string ERROR_CAUSE_STRING = "Inspect the StackTrace";
        protected const string EXITING_LOG_MESSAGE_FORMAT = "- - - Exiting {0} -----------------------";
        protected const string HTTP_REQUEST_FAILED_MESSAGE = "Response.IsSuccessStatusCode returned false meaning recieved some code other than Ok()- 200";
        protected const string LOG_HTTP_ERROR_FORMAT = "- - -Method: {0}: Parameter Value(s): {1} Cause: {2}";       

        public HttpClient HttpClient
        {
            // The first read creates the client and stores it in _httpClient, so later reads reuse
            // it. Proxy and settings are read only at that point.
            get { return _httpClient ?? InitializeHttpClient(); }
        }

        protected ILog Log { get; set;}

        // ReSharper disable once InconsistentNaming
        protected WebProxy Proxy { get; set; }

        /// <summary>
        /// Without a proxy argument, the direct client path is used.
        /// </summary>
        public ResourceRepository(WebProxy proxy = null)
        {
            Proxy = proxy;
            Log = LoggingService.Instance.GetLogger(typeof (ResourceRepository));
        }

        /// <summary>
        /// Handles getting a document resource via the CLIENT ACCESS HTTP API and
        /// save it to an archive location in current language path and save to the
        /// My Test Donwloads location as well
        /// </summary>
        /// <param name="relativeResource"></param>
        public async Task GetAndCopyResource(string relativeResource)
        {
            try
            {
                // CLIENT_PATHS -----------------
                var archiveLanguagePath = ClientPaths.Instance.GetSampleDocsLanguagePathBuild(ClientSettings.Instance.CurrentLanguagePrefix);
                // Forward slashes in the relative resource become backslashes so that it nests as
                // subfolders under the language archive.
                var toArchivePath = Path.Combine(archiveLanguagePath, relativeResource.Replace("/", @"\"));
                // The templates copy keeps only the file name, flattening any folders. For
                // "docs/a/b.pdf" it is MySampleDocumentsRoot\b.pdf. With no "/", LastIndexOf gives
                // -1, so the whole string is used.
                var toTemplatesPath = Path.Combine(
                    ClientPaths.Instance.MySampleDocumentsRoot,
                    (relativeResource.Substring(relativeResource.LastIndexOf("/", StringComparison.Ordinal) + 1)));

                // Both targets are resolved and checked before anything is created or downloaded,
                // so ".." segments cannot place files outside the two folders.
                if (!IsWithinFolder(toArchivePath, archiveLanguagePath) ||
                    !IsWithinFolder(toTemplatesPath, ClientPaths.Instance.MySampleDocumentsRoot))
                {
                    // A rejected path is logged and skipped without an exception, so the caller
                    // cannot tell it apart from a success.
                    Log.LogE("The sample document path '" + relativeResource + "' does not resolve inside the document folders and was not downloaded");
                    return;
                }

                // Create Archive paths if not there
                if (!Directory.Exists(Path.GetDirectoryName(toArchivePath)))
                {
                    // CreateDirectory also builds any missing parent folders.
                    Directory.CreateDirectory(Path.GetDirectoryName(toArchivePath));
                }

                if (!Directory.Exists(ClientPaths.Instance.MySampleDocumentsRoot))
                {
                    Directory.CreateDirectory(ClientPaths.Instance.MySampleDocumentsRoot);
                }

                // Append language to urls if needed first
                var urlString = string.Format("{0}/{1}", ClientSettings.Instance.CurrentLanguagePrefix, relativeResource);

                // The relative URL is resolved against BaseAddress. For language "en" and
                // "a/b.pdf" it requests "en/a/b.pdf".
                var response = await HttpClient.GetAsync(urlString);
                // A non-success status writes no files and logs nothing.
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        // Save to Downloaded TEST donwloads
                        using (var destinationStream = File.Create(toTemplatesPath))
                        {
                            // Each copy is written in full and flushed to disk before the next
                            // file is opened.
                            await stream.CopyToAsync(destinationStream);
                            destinationStream.Flush(true);
                            Log.LogI(string.Format("Downloaded '{0}' and copyed to '{1}' ", urlString, toTemplatesPath));
                        }
                        // Save and ensure big files get written to disk in the ARCHIVE
                        using (var destinationStream = File.Create(toArchivePath))
                        {
                            // REQUIRED: Reset to position of stream then copy
                            stream.Position = 0; 
                            // The second copy reads the same response stream again, which requires
                            // it to be rewound first.
                            await stream.CopyToAsync(destinationStream);
                            destinationStream.Flush(true);
                            Log.LogI(string.Format("Downloaded '{0}' and copyed to '{1}' ", urlString, toArchivePath));
                        }
                    }
                }
            }
            catch (HttpRequestException rex)
            {
                // Every failure is logged and swallowed, so this method never throws to its
                // caller.
                Log.LogE("An error occurred while trying to download and copy a the sample document " + relativeResource, rex);
            }
            catch (Exception ex)
            {
                Log.LogE("An error occurred while trying to download and copy a the sample document " + relativeResource, ex);
            }
        }

        /// <summary>
        /// log the enter of a method
        /// </summary>
        /// <param name="caller">to get the calling function name</param>
        public void LogEntering([CallerMemberName] string caller = "")
        {
            Log.LogI(string.Format(ENTER_LOG_MESSAGE_FORMAT, caller));
        }

        /// <summary>
        /// log an exception thrown in a method
        /// </summary>
        /// <param name="parametersString"></param>
        /// <param name="ex"></param>
        /// <param name="caller">to get the calling function name</param>
        public void LogException(object parametersString, Exception ex, [CallerMemberName] string caller = "")
        {
            Log.LogE(string.Format(LOG_HTTP_ERROR_FORMAT, caller, parametersString, ERROR_CAUSE_STRING), ex);
        }

        /// <summary>
        /// log the exit of a method
        /// </summary>
        /// <param name="caller">to get the calling function name</param>
        public void LogExiting([CallerMemberName] string caller = "")
        {
            Log.LogI(string.Format(EXITING_LOG_MESSAGE_FORMAT, caller));
        }

        /// <summary>
        /// log the error of a http request
        /// </summary>
        /// <param name="parametersString"></param>
        /// <param name="caller">to get the calling function name</param>
        public void LogHttpRequestError(object parametersString, [CallerMemberName] string caller = "")
        {
            Log.LogE(string.Format(LOG_HTTP_ERROR_FORMAT, caller, parametersString, HTTP_REQUEST_FAILED_MESSAGE));
        }

        /// <summary>
        /// Determines whether a path resolves to a location below the given folder
        /// </summary>
        private static bool IsWithinFolder(string path, string folder)
        {
            // An empty folder falls back to the current directory. A trailing separator is
            // enforced, so "C:\Docs" does not match "C:\DocsOld\x".
            var folderFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Comparison ignores case, matching Windows path semantics. The folder itself, without
            // a trailing part, does not count as inside.
            return Path.GetFullPath(path).StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Handles creating the HttpRequest wrapper client depending on settings
        /// </summary>
        /// <returns></returns>
        private HttpClient InitializeHttpClient()
        {
            // ----------- Web Proxy Support -----------------

            // If the caller needs a proxy
            if (Proxy != null)
            {
                // Inspect Login settings and procced accordingly
                if (Settings.UseAuthentication)
                {
                    // With a proxy and authentication, the HMAC handler sits in front of the
                    // proxy-enabled handler, so requests are signed before they go out.
                    _httpClient = System.Net.Http.HttpClientFactory.Create(new HttpClientHandler
                    {
                        Proxy = Proxy,
                        UseProxy = true
                    }, new HmacAuthenticationDelegatingHandler());
                }
                else
                {
                    _httpClient = System.Net.Http.HttpClientFactory.Create(new HttpClientHandler
                    {
                        Proxy = Proxy,
                        UseProxy = true
                    });
                }
            }
            // No proxy needed
            else
            {
                // Without a proxy, only the authentication setting decides whether requests are
                // signed.
                _httpClient = Settings.UseAuthentication
                        ? System.Net.Http.HttpClientFactory.Create(new HmacAuthenticationDelegatingHandler())
                        : new HttpClient();
            }
            // ----------- End Web Proxy Support -----------------

            _httpClient.BaseAddress = new Uri(Settings.DocumentServerBaseUrl);            

            // Try to setup timeout for web api requests
            _httpClient.Timeout = TimeSpan.FromSeconds(Settings.WebApiRequestTimeout);

            // Process headers
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            // IE 10.0 user-agent header string override
            _httpClient.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)");
            // BaseAddress, timeout in seconds and headers are set before the client is returned
            // and first used. HttpClient rejects changes to these after a request has been sent.
            return _httpClient;
        }
    }
}
