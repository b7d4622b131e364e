/*
 * A download-progress window and a per-resource progress record. The constructor that takes file
 * paths builds a ResourceDownloaderViewModel and binds it. Loaded starts the downloads, building a
 * default view model first if none exists. Cancel asks the view model to delete copied resources
 * before closing. Both buttons close through DialogResult or Close, depending on whether the
 * window was opened with ShowDialog.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.ObviVan.Presentation.Downloader {
    /// <summary>
    /// Progress record for one resource; Complete and CopyCompleted are not set by the constructor
    /// and start false.
    /// </summary>
    public class DownloadItem {
        public DownloadItem(string fullResourceUri, double totalBytes, double downloaded, int progress, string archivePath = "", string templatesPath = "") {
            FullResourceUri = fullResourceUri;
            TotalBytes = totalBytes;
            Downloaded = downloaded;
            Progress = progress;
            ArchivePath = archivePath;
            TemplatesPath = templatesPath;
        }

        public string ArchivePath { get; set; }
        public bool Complete { get; set; }
        public bool CopyCompleted { get; set; }
        public double Downloaded { get; set; }
        public string FullResourceUri { get; set; }
        public int Progress { get; set; }
        public string TemplatesPath { get; set; }
        public double TotalBytes { get; set; }
    }

    /// <summary>
    ///     Interaction logic for ResourceDownloader.xaml
    /// </summary>
    public partial class ResourceDownloader : MetroWindow {
        #region Fields

        private readonly log4net.ILog _logger;
        private ResourceDownloaderViewModel _viewModel;

        #endregion Fields

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ResourceDownloader" /> class.
        /// </summary>
        public ResourceDownloader() {
            _logger = LoggingService.Instance.GetLogger(typeof(ResourceDownloader));
            InitializeComponent();
        }

        public ResourceDownloader(List<string> relativeFilePaths, bool copyToTemplatesDirectory = true)
            : this() {
            _viewModel = new ResourceDownloaderViewModel(relativeFilePaths, copyToTemplatesDirectory);
            DataContext = _viewModel;

            // Without the copy step, the title-bar close button is hidden and disabled, which
            // leaves the dialog's own buttons as the way out.
            if (!copyToTemplatesDirectory) {
                ShowCloseButton = false;
                IsCloseButtonEnabled = false;
            }
        }

        private void CancelCmd_OnClick(object sender, RoutedEventArgs e) {
            _viewModel.DeleteCopiedResources();
            // DialogResult may only be set on a window shown with ShowDialog, where setting it
            // also closes the window; any other window is closed directly.
            if (IsModal()) {
                DialogResult = false;
            }
            else {
                Close();
            }
        }

        private void OkCmd_OnClick(object sender, RoutedEventArgs e) {
            if (IsModal()) {
                DialogResult = true;
            }
            else {
                Close();
            }
        }

        private void ResourceDownloader_OnLoaded(object sender, RoutedEventArgs e) {
            // With the parameterless constructor, a default view model is created here and bound
            // before downloads start.
            if (_viewModel == null) { _viewModel = new ResourceDownloaderViewModel(); DataContext = _viewModel; }
            _viewModel.StartDownloads();
        }

        public bool IsModal() {
            // WPF exposes no public modal flag, so the private Window field is read by reflection;
            // if the field isn't found, the window counts as not modal.
            FieldInfo windowShowingAsDialogField = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);
            return (windowShowingAsDialogField != null) && ((bool)windowShowingAsDialogField.GetValue(this));
        }

        #endregion Constructors
    }
}
