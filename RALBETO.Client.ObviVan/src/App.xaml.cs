namespace RALBETO.Client.ObviVan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Threading;

    using MahApps.Metro;

    using RALBETO.Client.Common;
    using static RALBETO.Client.Common.Extentions;
    using RALBETO.Client.Common.Global;
    using RALBETO.Client.ObviVan.BusinessLogic.Core;
    using RALBETO.Client.ObviVan.BusinessLogic.Factory;
    using RALBETO.Client.ObviVan.Presentation;
    using RALBETO.Client.ObviVan.Resources.Service;
    using RALBETO.Client.Data;

    using Application = System.Windows.Application;
    using UserControl = System.Windows.Controls.UserControl;

    public partial class App
    {
        /// <summary>
        /// Static, so the named semaphore is held for the whole process life and the name stays
        /// claimed while this copy runs.
        /// </summary>
        private static readonly Semaphore SingleInstanceWatcher;

        private CommandObject _commOb;

        static App()
        {
            // ***** START SINGLE INSTANCE *****
            bool createdNew;
            // The name is the assembly name and is shared across processes. A false createdNew
            // means another copy already created it. This runs in the static constructor, before
            // any startup code.
            SingleInstanceWatcher = new Semaphore(0, 1, Assembly.GetExecutingAssembly().GetName().Name, out createdNew);

            if (createdNew)
            {
                // don't dispose the semaphore while the app is running
                return;
            }

            Process curProcess = Process.GetCurrentProcess();
            // Picks any other process with the same name. This can be null if that copy has just
            // exited.
            Process existingProcess = Process.GetProcessesByName(curProcess.ProcessName)
                .FirstOrDefault(proc => proc.Id != curProcess.Id);

            if (existingProcess != null)
            {
                // bring the already running instance to the front
                NativeMethods.SetForegroundWindow(existingProcess.MainWindowHandle);

                // if the window is minimized, restore it
                NativeMethods.ShowWindow(existingProcess.MainWindowHandle, WindowShowStyle.Restore);
            }

            // Exit code -2 marks a second copy. It exits even when no running window was found.
            Environment.Exit(-2);

            // ***** END SINGLE INSTANCE *****
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LoggingService.Instance.GetLogger(typeof(App)).LogF(
                "APP:0001-0 => Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e )",
                e.Exception);

            DialogFactory.CreateErrorDialog(
                "An unexpected application exception has been thrown. Please note what user events have led to this error and contact the development team.",
                e.Exception,
                "APP:0001-0").ShowDialog();

            // Marks the exception handled, so the app keeps running after the dialog is closed.
            e.Handled = true;
        }

        public List<CultureInfo> GetSupportedCultures()
        {
            // When culture change is off, returns null and caches nothing in ClientSettings.
            if (!ClientSettings.Instance.AllowCultureChange)
            {
                return null;
            }

            // The current culture is always first. A folder named for that same culture adds it a
            // second time.
            var cultures = new List<CultureInfo> { CultureInfo.CurrentCulture };

            string[] directories = Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory);

            foreach (var directory in directories)
            {
                // A folder counts only if its name parses as a culture and it holds
                // ObviVan.resources.dll. Names that are not cultures throw, and the empty catch
                // skips them.
                try
                {
                    // try to create a DirectoryInfo object and a Culture object from the structure  ** might throw exception
                    var dirInfo = new DirectoryInfo(directory);

                    // try to create a CultureInfo object    ** might throw exception
                    var cultInfo = CultureInfo.GetCultureInfo(dirInfo.Name);

                    // Check if the directory contains the resource files. If it does, it holds the resources for the culture.
                    if (dirInfo.GetFiles("ObviVan.resources.dll").Length == 0)
                    {
                        continue;
                    }

                    cultures.Add(cultInfo);
                }
                catch
                {
                }
            }

            ClientSettings.Instance.SetSupportedCultures(cultures);

            return cultures;
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            LoggingService.Instance.GetLogger(typeof(App), ClientPaths.Instance.LogConfigurationFile).LogI("Application has started");

            // Not awaited, because the method is async void. Startup goes on before the
            // directories are checked, and its error dialog may appear later.
            EnsureDirectories();

            //Ensures proxy creation, but this is done prior to login...
            bool dirCreated = await FileIoHelper.EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.ProxySetupDirectory);
            if (!dirCreated)
            {
                DialogFactory.CreateErrorDialog(
                    "Failed to create the proxy file directory with elevated permisions. Directory at: " + ClientPaths.Instance.ProxySetupDirectory, "APP:0003-0").ShowDialog();
            }

            //Delete any of the old sample docs that are not in the register... since this could be caused by a crash or closing
            FileIoHelper.DeleteSampleDocsUserDirectoryAsync();

            // Any argument containing "vt" in any case sets the flag (for example "/VT"), except
            // name=value switches: their values (encrypted credentials) may contain "vt" by chance.
            ClientSettings.Instance.SetIsValidationTool(e.Args.Any(arg => !arg.Contains("=") && arg.ToLower().Contains("vt")));

            //Discover the cultures supported by this application. (And cache in ClientSettings)
            await Task.Run(() => this.GetSupportedCultures());

            // Keeps the language from before the user config loads, so the locale changes only if
            // that config altered it.
            string origCulture = ClientSettings.Instance.Language;
            FileIoHelper.LoadUserConfigSettings();

            if (origCulture != ClientSettings.Instance.Language)
            {
                ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);
            }

            //Client settings are now initialized, get started on the accent color.
            ThemeManager.DetectAppStyle(Current); // begin with the default style

            // Custom accents must be registered before GetAccent looks them up by name below.
            ThemeManager.AddAccent("Word", new Uri("pack://application:,,,/Themes/WordAccent.xaml"));
            ThemeManager.AddAccent("Excel", new Uri("pack://application:,,,/Themes/ExcelAccent.xaml"));
            ThemeManager.AddAccent("Outlook", new Uri("pack://application:,,,/Themes/OutlookAccent.xaml"));
            ThemeManager.AddAccent("PowerPoint", new Uri("pack://application:,,,/Themes/PowerPointAccent.xaml"));
            ThemeManager.AddAccent("Access", new Uri("pack://application:,,,/Themes/AccessAccent.xaml"));

            // now change the app style based on the accent and theme from the settings
            ThemeManager.ChangeAppStyle(
                Current,
                ThemeManager.GetAccent(ClientSettings.Instance.CurrentAccentColorName),
                ThemeManager.GetAppTheme(ClientSettings.Instance.CurrentAppThemeName));

            this.SwitchServer();
        }

        protected void SwitchServer()
        {
#pragma warning disable 612, 618
            this._commOb = BusinessLogic.Core.SwitchServer.Switch();
#pragma warning restore 612, 618

            // With no command object, no login window is shown.
            if (this._commOb == null)
            {
                return;
            }

            // Must come first: the geo-IP request below reads UserProxyDataHandler.Proxy, which
            // this sets.
            this.CheckProxyFile();

            // The continuation runs on the UI thread. Login is shown without waiting, so
            // IpAddressFromService may still be unset when it opens.
            RepositoryFactory.Instance.CreateGeoIpRepositoryRepository(this._commOb.UserProxyDataHandler.Proxy).GetGeoIp().ContinueWith(
                ant =>
                {
                    ClientSettings.Instance.IpAddressFromService = ant.Result;
                },
                TaskScheduler.FromCurrentSynchronizationContext());

            new Login { CommObject = this._commOb }.Show();
        }

        private static async void EnsureDirectories()
        {
            string dirFailMsg = await FileIoHelper.EnsureDirectories();

            // A non-blank result holds the failure text and is shown in the dialog body.
            if (!dirFailMsg.IsBlank())
            {
                DialogFactory.CreateErrorDialog(
                    "We cannot access a directory of which the RALBETO depend on.", new FlowDocument(new Paragraph(new Run(dirFailMsg))), "APP:0004-0").ShowDialog();
            }
        }

        /// <summary>
        /// Replaces any existing proxy handler. It reads values only when the file exists or was
        /// created, and otherwise reports the problem in a dialog.
        /// </summary>
        private void CheckProxyFile()
        {
            /* Create a data access to the user proxy file */

            //Construct the handler...
            this._commOb.UserProxyDataHandler = new UserProxyDataHandler();
            try
            {
                //Ensure in existence
                if (this._commOb.UserProxyDataHandler.EnsureUserProxyDataFileExists())
                {
                    //Get the data from file and it is automatically set into the local values
                    this._commOb.UserProxyDataHandler.GetProxyValuesFromFile();
                }
                else
                {
                    DialogFactory.CreateErrorDialog(
                        "The Proxy file was not created.", "APP:0003-0").ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LoggingService.Instance.GetLogger(typeof(App)).LogE("APP:0003 => Meesage='The proxy file could not be created. Probably a missing .net framework version or directory CAS permissions.'");

                DialogFactory.CreateErrorDialog(
                    "The Proxy file was not created.\nPlease install .NET Framework 3.5 or newer to fix this error.", ex, "APP:0003-1").ShowDialog();
            }
        }
    }
}
