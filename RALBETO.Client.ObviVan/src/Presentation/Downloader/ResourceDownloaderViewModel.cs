/*
 * Downloads a list of resource files from the document server one after another into a
 * language-specific archive folder, can copy each into a templates folder, and publishes progress
 * text and flags that a window binds to. StartDownloads builds the paths for each resource and
 * awaits DownloadFile, which gives every file its own WebClient and adds an entry to the shared
 * _downloads list. The client's progress and completion events find that entry by its BaseAddress,
 * update it, and recompute totals over every entry added so far. DownloadResourcesCompleted and
 * CopyResourcesCompleted decide whether StartDownloads reports success and switches tabs.
 * DeleteCopiedResources later removes the files recorded in the list on a background task.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Annotations;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;

#endregion

namespace RALBETO.Client.ObviVan.Presentation.Downloader
{
    public class ResourceDownloaderViewModel : INotifyPropertyChanged
    {
        #region Private Variables

        /// <summary>
        /// Holds one entry per file started. Entries are never removed, so the sums, averages and
        /// "all complete" checks cover every file added so far, and DeleteCopiedResources can still
        /// find the paths after the downloads end.
        /// </summary>
        private readonly List<DownloadItem> _downloads;

        /// <summary>
        /// The logger is requested for the ResourceDownloader type, so entries appear under that
        /// name rather than this view model's.
        /// </summary>
        private readonly ILog _logger;
        /// <summary>
        /// Stays null when the parameterless constructor is used. StartDownloads checks for that
        /// case.
        /// </summary>
        private readonly List<string> _relativeResourcePaths;
        private double _percent;
        private string _percentText;
        private string _remainingText;
        private string _resourcesText;
        private string _speedText;
        /// <summary>
        /// Set by StartDownloads. The progress handler divides by its elapsed seconds, so it must
        /// be started before any download reports progress.
        /// </summary>
        private Stopwatch _stopWatch;
        private string _totalText;
        private string _messageText;
        private bool _downloading;
        private int _selectedTabIndex;

        #endregion

        #region Public Variables

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public ResourceDownloaderViewModel()
        {
            _logger = LoggingService.Instance.GetLogger(typeof (ResourceDownloader));
            _downloads = new List<DownloadItem>();
        }

        /// <summary>
        /// Chaining to this() makes sure the logger and the download list exist before the paths
        /// are stored.
        /// </summary>
        public ResourceDownloaderViewModel(List<string> relativeFilePaths, bool copyToArchiveAndTemplatesDirectories) : this()
        {
            _relativeResourcePaths = relativeFilePaths;
            CopyToArchiveAndTemplatesDirectories = copyToArchiveAndTemplatesDirectories;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Becomes true only when every entry has CopyCompleted set. It is recomputed in
        /// DownloadFile after each file.
        /// </summary>
        public bool CopyResourcesCompleted { get; private set; }

        public bool CopyToArchiveAndTemplatesDirectories { get; set; }

        /// <summary>
        /// Set by the completion handler and recomputed in DownloadFile's catch. StartDownloads
        /// reads it after its last await.
        /// </summary>
        public bool DownloadResourcesCompleted { get; private set; }

        public double Percent
        {
            get { return _percent; }
            set
            {
                // The change check stops bound views from refreshing when the value has not
                // changed. double.Equals also counts NaN as equal to NaN. The text properties
                // below use the same guard with string equality.
                if (value.Equals(_percent))
                {
                    return;
                }
                _percent = value;
                RaisePropertyChanged("Percent");
            }
        }

        public string PercentText
        {
            get { return _percentText; }
            set
            {
                if (value == _percentText)
                {
                    return;
                }
                _percentText = value;
                RaisePropertyChanged("PercentText");
            }
        }

        public string RemainingText
        {
            get { return _remainingText; }
            set
            {
                if (value == _remainingText)
                {
                    return;
                }
                _remainingText = value;
                RaisePropertyChanged("RemainingText");
            }
        }

        public string ResourcesText
        {
            get { return _resourcesText; }
            set
            {
                if (value == _resourcesText)
                {
                    return;
                }
                _resourcesText = value;
                RaisePropertyChanged("ResourcesText");
            }
        }

        public string SpeedText
        {
            get { return _speedText; }
            set
            {
                if (value == _speedText)
                {
                    return;
                }
                _speedText = value;
                RaisePropertyChanged("SpeedText");
            }
        }


        public string TotalText
        {
            get { return _totalText; }
            set
            {
                if (value == _totalText)
                {
                    return;
                }
                _totalText = value;
                RaisePropertyChanged("TotalText");
            }
        }

        public string MessageText
        {
            get { return _messageText; }
            set
            {
                if (value == _messageText)
                {
                    return;
                }
                _messageText = value;
                RaisePropertyChanged("MessageText");
            }
        }

        /// <summary>True while the files are being fetched; the window shows percent and speed only then.</summary>
        public bool Downloading
        {
            get { return _downloading; }
            set
            {
                if (value == _downloading)
                {
                    return;
                }
                _downloading = value;
                RaisePropertyChanged("Downloading");
            }
        }

        /// <summary>The window's tab: 0 shows the progress and Cancel, 1 the OK button once all is installed.</summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (value == _selectedTabIndex)
                {
                    return;
                }
                _selectedTabIndex = value;
                RaisePropertyChanged("SelectedTabIndex");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs when each file finishes. A file that ended without error or cancel is marked
        /// Complete here too, as the progress handler does when a file reports 100 percent (a file
        /// of unknown size never does). It acts only once every item added so far is Complete.
        /// </summary>
        private void DownloadItemCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Each file has its own WebClient, so the sender's BaseAddress identifies which entry
            // finished.
            var client = sender as System.Net.WebClient;
            var finished = client == null ? null : _downloads.FirstOrDefault(d => d.FullResourceUri == client.BaseAddress);
            if (finished != null && e.Error == null && !e.Cancelled)
            {
                finished.Complete = true;
            }

            // Nothing more happens while any entry added so far is still incomplete.
            if (!_downloads.All(d => d.Complete))
            {
                return;
            }

            // The cancel notice is a modal dialog, and the method returns without setting the
            // completion flag.
            if (e.Cancelled)
            {
                DialogFactory.CreateMessageDialogOk("Download has been canceled.").ShowDialog();
                return;
            }

            if (!_downloads.All(d => d.Complete))
            {
                return;
            }
            // The success flag is set only after every entry has been marked Complete.
            DownloadResourcesCompleted = true;
        }

        private void DownloadItemProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            var client = sender as System.Net.WebClient;
            if (client == null)
            {
                return;
            }

            // An event whose address matches no entry is ignored.
            var download = _downloads.FirstOrDefault(d => d.FullResourceUri == client.BaseAddress);
            if (download == null)
            {
                return;
            }
            download.Downloaded = e.BytesReceived;
            download.TotalBytes = e.TotalBytesToReceive;
            download.Progress = e.ProgressPercentage;

            // Both sums run over every entry. For example, totals of 2048 and 1024 bytes with 1024
            // and 0 received give maxBytes 3072 and receivedBytes 1024. Remaining text is then
            // "2.00 KB's (2048.00 byte's)" and total text is "3.00 KB's (3072.00 byte's)".
            double maxBytes = _downloads.Sum(t => t.TotalBytes);
            double receivedBytes = _downloads.Sum(s => s.Downloaded);
            RemainingText = string.Format("{0} KB's ({1} byte's)", ((maxBytes - receivedBytes)/1024).ToString("0.00"),
                (maxBytes - receivedBytes).ToString("0.00"));
            TotalText = string.Format("{0} KB's ({1} byte's)", (maxBytes/1024).ToString("0.00"),
                (maxBytes).ToString("0.00"));
            // Speed is all bytes received since the stopwatch started, divided by elapsed seconds.
            // For example, 1024 bytes after 0.5 s gives "2.00 kb/s".
            SpeedText = string.Format("{0} kb/s", ((receivedBytes/1024)/_stopWatch.Elapsed.TotalSeconds).ToString("0.00"));
            if (download.Progress == 100)
            {
                download.Complete = true;
            }
            // This is a plain average of the per-file percents, not weighted by size. Files at 50
            // and 0 show 25 whatever their sizes. The number is not rounded, so the text can carry
            // many decimals, such as "33.3333333333333%".
            double averagePercent = _downloads.Average(d => d.Progress);
            PercentText = averagePercent + "%";
            Percent = averagePercent;
        }

        /// <summary>
        /// Downloads one file to archivePath and, when CopyToArchiveAndTemplatesDirectories is
        /// set, copies it to templatesPath. Errors are logged and clear the completion flags, so the
        /// caller moves on to the next resource without reporting success.
        /// </summary>
        private async Task DownloadFile(string urlAddress, string archivePath, string templatesPath)
        {
            // The relative address already carries the language prefix and resource path, which
            // StartDownloads assembled.
            string fullUriPath = Settings.DocumentServerBaseUrl + urlAddress;
            using (var client = new System.Net.WebClient())
            {
                // BaseAddress is used both as the request target, since the relative address
                // passed below is empty, and as the key the event handlers use to find this entry.
                client.BaseAddress = fullUriPath;
                client.DownloadFileCompleted += DownloadItemCompleted;
                client.DownloadProgressChanged += DownloadItemProgressChanged;

                // The entry is added before the download begins, so the event handlers can find
                // it. Its counters start at zero, and its templates path stays empty until a copy
                // succeeds.
                _downloads.Add(new DownloadItem(fullUriPath, 0, 0, 0, archivePath, ""));

                // Appends only the file name after the last slash. For example,
                // "en/forms/lease.docx" adds "lease.docx", joined to earlier names with ", ".
                ResourcesText = (ResourcesText.IsBlank())
                    ? fullUriPath.Substring(fullUriPath.LastIndexOf("/", StringComparison.Ordinal) + 1)
                    : ResourcesText + ", " + fullUriPath.Substring(fullUriPath.LastIndexOf("/", StringComparison.Ordinal) + 1);
                try
                {
                    // Awaiting here is what makes StartDownloads fetch the files one at a time.
                    await client.DownloadFileTaskAsync("", archivePath);
                    var download = _downloads.FirstOrDefault(d => d.FullResourceUri == fullUriPath);
                    // Without the flag, the templates copy is skipped and the item counts as
                    // copied.
                    if (!CopyToArchiveAndTemplatesDirectories)
                    {
                        if (download != null)
                        {
                            download.CopyCompleted = true;
                        }
                        // Recomputed over all entries, so it is true only when every file so far
                        // counts as copied.
                        CopyResourcesCompleted = _downloads.All(c => c.CopyCompleted);
                        return;
                    }
                    // CopyCompleted and the templates path to delete on cancel are set only when
                    // the downloaded file exists; File.Create overwrites any existing templates file.
                    if (File.Exists(archivePath))
                    {
                        // The archive file is opened read-only and streamed into the templates
                        // file. That file is named only by the resource's file name, so two
                        // resources with the same name end up in one templates file.
                        using (FileStream inputStream = new FileStream(archivePath, FileMode.Open, FileAccess.Read))
                        {
                            using (FileStream outputStream = File.Create(templatesPath))
                            {
                                inputStream.CopyTo(outputStream);
                                outputStream.Flush();
                                if (download != null)
                                {
                                    download.CopyCompleted = true;
                                    download.TemplatesPath = templatesPath;
                                }
                            }
                            inputStream.Flush();
                        }
                    }
                    // If the archive file is missing, this entry stays uncopied and the flag turns
                    // false.
                    CopyResourcesCompleted = _downloads.All(c => c.CopyCompleted);
                }
                catch (Exception ex)
                {
                    // The message logs the relative address, not the full server URL.
                    _logger.LogE(string.Format("Problem downloading and copying resource from {0} to {1}", urlAddress,
                        archivePath), ex);
                    // Both flags are recomputed from the list, so an entry that failed to download
                    // or copy holds its flag false.
                    DownloadResourcesCompleted = _downloads.All(d => d.Complete);
                    CopyResourcesCompleted = _downloads.All(c => c.CopyCompleted);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     This method will asynchronously run in the back.  That way if the method is called multiple times,
        ///     if will not complain about not being able to access a file because it is being used in another process
        /// </summary>
        public void DeleteCopiedResources()
        {
            if (_downloads != null && _downloads.Count > 0)
            {
                // The task is not awaited, so the call returns at once and the deletions happen in
                // the background.
                Task.Run(() =>
                {
                    _downloads.ForEach(d =>
                    {
                        try
                        {
                            // An IOException, such as a locked file, is swallowed so that the
                            // remaining files are still attempted.
                            if (File.Exists(d.ArchivePath))
                            {
                                File.Delete(d.ArchivePath);
                            }
                        }
                        catch (IOException)
                        {
                        }

                        try
                        {
                            // TemplatesPath is empty unless the copy succeeded, and File.Exists
                            // returns false for an empty path, so no templates delete is tried
                            // then.
                            if (File.Exists(d.TemplatesPath))
                            {
                                File.Delete(d.TemplatesPath);
                            }
                        }
                        catch (IOException)
                        {
                        }
                    });
                });
            }
        }

        /// <summary>
        /// With the parameterless constructor the path list is null and nothing is fetched. Files
        /// are fetched one after another because each download is awaited.
        /// </summary>
        public async void StartDownloads()
        {
            // The stopwatch restarts on every call, so the speed figure measures only the current
            // run.
            _stopWatch = Stopwatch.StartNew();
            Downloading = true;
            if (_relativeResourcePaths != null && _relativeResourcePaths.Count > 0)
            {
                foreach (string resource in _relativeResourcePaths)
                {
                    // The archive path keeps the resource's folders under the language build path.
                    // For example, "forms/lease.docx" becomes "forms\lease.docx" beneath that
                    // root. The templates path keeps only "lease.docx" under
                    // MySampleDocumentsRoot.
                    string archivePath = Path.Combine(
                        ClientPaths.Instance.GetSampleDocsLanguagePathBuild(ClientSettings.Instance.CurrentLanguagePrefix),
                        resource.Replace("/", @"\"));
                    string templatesPath = Path.Combine(ClientPaths.Instance.MySampleDocumentsRoot,
                        resource.Substring(resource.LastIndexOf("/", StringComparison.Ordinal) + 1));
                    // Creates any missing subfolders so that WebClient can write the archive file.
                    var dirName = Path.GetDirectoryName(archivePath);
                    if (dirName != null && !Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }
                    if (!Directory.Exists(ClientPaths.Instance.MySampleDocumentsRoot))
                    {
                        Directory.CreateDirectory(ClientPaths.Instance.MySampleDocumentsRoot);
                    }
                    // With prefix "en" and resource "forms/lease.docx" this gives
                    // "en/forms/lease.docx". DownloadFile appends it to the server base URL.
                    string url = string.Format("{0}/{1}", ClientSettings.Instance.CurrentLanguagePrefix, resource);
                    await DownloadFile(url, archivePath, templatesPath);
                }
            }

            // Cleared even when a download failed, so the percent and speed display is hidden
            // after any run.
            Downloading = false;
            // The success message and the OK tab appear only when both flags are true after the
            // last await; otherwise the window stays on Cancel.
            if (DownloadResourcesCompleted && CopyResourcesCompleted)
            {
                // The stopwatch is stopped only on success.
                _stopWatch.Stop();
                MessageText = "All resources have successfully completed downloading and are installed!";
                SelectedTabIndex = 1;
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value,
            // even if a handler is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
