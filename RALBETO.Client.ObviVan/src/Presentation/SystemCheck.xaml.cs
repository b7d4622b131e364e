/*
 * Runs a set of environment checks in a WPF dialog and shows their progress: a connection probe,
 * an IsFlashPlayerInstalledAsync probe, a NetFxVersion entry, and seven CheckPia probes each for
 * "2010" and "2013", plus three maintenance tasks and a back button. Every check follows one
 * shape: disable its control's link button, show a working message in TxtUpdateUser and append it
 * to TasksHistory, run a SysCheckHelper probe, set the matching SystemCheckViewModel item's State,
 * then re-enable the button and report completion. Page_Loaded starts all seventeen checks at once
 * through RunAllChecks, and each control's RunCheck handler reruns its own check. Awaits resume on
 * the UI thread, so the view model, the status text and the history string are changed there,
 * while the blocking probes run on the thread pool. Resource lookups rely on the constructor
 * having registered GlobalRsrc and set the culture first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.SystemCheck;
using RALBETO.Client.ObviVan.Presentation.ViewModels;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.Models.Enum;
using log4net;
using Microsoft.Win32;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Interaction logic for SystemCheck.xaml
    /// </summary>
    public partial class SystemCheck
    {
        #region Dependency Properties

        /// <summary>
        /// Registered as a dependency property so the XAML can bind to the running log; it has no
        /// default value, so it starts null, and the first += works because string concatenation
        /// treats null as empty.
        /// </summary>
        public static readonly DependencyProperty TasksHistoryProperty = DependencyProperty.Register("TasksHistory", typeof(string), typeof(SystemCheck));

        /// <summary>
        /// Grows by one entry at the start and one at the end of every check run, including reruns,
        /// and is never cleared in this class.
        /// </summary>
        public string TasksHistory
        {
            get { return (string)GetValue(TasksHistoryProperty); }
            set { SetValue(TasksHistoryProperty, value); }
        }
        #endregion

        #region Regular Properties
        /// <summary>
        /// Created once in the constructor and used as the DataContext, so every State written here
        /// reaches the XAML bindings.
        /// </summary>
        private readonly SystemCheckViewModel _viewModel;

        /// <summary>
        /// These three texts are read once in the constructor, so they stay in the culture that was
        /// active when the window was built.
        /// </summary>
        private readonly string _strSysCheck;
        private readonly string _workingString;
        private readonly string _finishedString;
        
        /// <summary>
        /// Records exceptions from the connection probe and the CheckPia probes; the maintenance
        /// tasks do not log.
        /// </summary>
        private readonly ILog _logger;

        public SystemCheckViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public string StrSysCheck
        {
            get { return _strSysCheck; }
        }

        public string WorkingString
        {
            get { return _workingString; }
        }

        public string FinishedString
        {
            get { return _finishedString; }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Order matters: the resource manager is registered and the locale changed before any text
        /// is read, and InitializeComponent runs before FlowDirection and DataContext are set on
        /// the loaded tree.
        /// </summary>
        public SystemCheck()
        {
            _logger = LoggingService.Instance.GetLogger(typeof(SystemCheck));
            // Registers GlobalRsrc under the key "GlobalRsrc", which every later GetResourceString
            // call in this class passes as its first argument.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
            // Sets the culture for later lookups; the GlobalRsrc properties read on the next lines
            // come after this call.
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);

            _strSysCheck = GlobalRsrc.titleSysCheck; 
            _workingString = GlobalRsrc.SystemCheck_Ctor_Checking;
            _finishedString = GlobalRsrc.SystemCheck_Ctor_DoneChecking;
            _viewModel = new SystemCheckViewModel();
            // Builds the XAML tree, creating the named controls such as TxtUpdateUser and the
            // check controls that the handlers below use.
            InitializeComponent();
            // The stored setting is cast straight to the WPF FlowDirection enum, so its numeric
            // value must match one of that enum's members.
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
            // Set after InitializeComponent so the bindings in the loaded XAML resolve against the
            // view model.
            DataContext = _viewModel;
        }
        #endregion


        #region Events
        /// <summary>
        /// Sets the title, then starts every check; the task RunAllChecks returns is not awaited,
        /// so this handler returns while the checks keep running.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Title = StrSysCheck;

            // Starts the connection, IsFlashPlayerInstalledAsync, NetFx, 2010 and 2013 checks
            // together; their status updates interleave on the UI thread as each one finishes.
            RunAllChecks();
        }

        // Connecting task
        private async void InternetCheck_OnRunCheck(object sender, RoutedEventArgs e)
        {
            // Each RunCheck handler only awaits the matching check method, so a rerun from a
            // control goes through the same code as the run started on load.
            await OnInternetCheck_OnRunCheck();
        }

        // Check Flash
        private async void FlashCheckUC_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await OnFlashCheckUC_OnRunCheck();
        }

        // NET Framework check
        private async void NetFxCheckUC_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await OnNetFxCheckUC_OnRunCheck();
        }

        /// <summary>
        /// Shows a working message, awaits the connection probe, and maps its result to Success or
        /// Failed; a thrown exception is logged and leaves connected false, so it shows as Failed
        /// rather than Undetermined.
        /// </summary>
        private async Task OnInternetCheck_OnRunCheck()
        {
            // Disabled for the length of the probe so the control cannot start a second run of
            // this check while one is pending.
            InternetCheckUc.LinkButtonIsEnabled = false;
            TxtUpdateUser.Text = ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnInternetCheck_Checking_Connection");
            // The same resource text goes to the status line and, with a line break, to the
            // history log.
            TasksHistory += $"{ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnInternetCheck_Checking_Connection")}\n";

            // The helper is already asynchronous, so no Task.Run is needed here. The await resumes
            // on the UI thread before the state and the controls are touched.
            // Offline the helper faults; that counts as no connection.
            var connected = false;
            try
            {
                connected = await SysCheckHelper.CanConnectToObviVanAsync();
            }
            catch (Exception ex)
            {
                _logger.LogE("SystemCheck internet check", ex);
            }
            // Written after the await, so the view model changes on the UI thread.
            ViewModel.InternetConnectionCheck.State = connected ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            InternetCheckUc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnInternetCheck_Finished");
            TasksHistory += $"{ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnInternetCheck_Finished")}\n";
        }

        /// <summary>
        /// Awaits IsFlashPlayerInstalledAsync directly, without Task.Run, and maps its result to
        /// Success or Failed; unlike the other probes there is no catch here, so an exception
        /// leaves the link button disabled and reaches the awaiting caller.
        /// </summary>
        private async Task OnFlashCheckUC_OnRunCheck()
        {
            FlashCheckUc.LinkButtonIsEnabled = false;
            TxtUpdateUser.Text = ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnFlashCheckUC_CheckingFlashPlayer");
            TasksHistory += $"{ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnFlashCheckUC_CheckingFlashPlayer")}\n";
            var flashInstalled = await SysCheckHelper.IsFlashPlayerInstalledAsync();

            ViewModel.FlashPlayerCheck.State = ESysCheckItemState.Undetermined;
            ViewModel.FlashPlayerCheck.State = flashInstalled ? ESysCheckItemState.Success : ESysCheckItemState.Failed;

            FlashCheckUc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnFlashCheckUC_FisnishedCheckingFlashPlayer");
            TasksHistory += $"{ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnFlashCheckUC_FisnishedCheckingFlashPlayer")}\n";
        }

        /// <summary>
        /// Contains no await, so it finishes synchronously and returns a completed task; the
        /// NetFxVersion state is set straight to Success without calling any helper.
        /// </summary>
        private async Task OnNetFxCheckUC_OnRunCheck()
        {
            NetFxCheckUc.LinkButtonIsEnabled = false;
            TxtUpdateUser.Text = ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnNetFxCheckUC_CheckingNetFrameworks");
            TasksHistory += $"{ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnNetFxCheckUC_CheckingNetFrameworks")}\n";
            // No probe result feeds this value, so it is Success on every run.
            ViewModel.NetFxVersion.State = ESysCheckItemState.Success;

            TxtUpdateUser.Text = ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnNetFxCheckUC_FinishedCheckingNetFrameworks");
            TasksHistory += $"{ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_OnNetFxCheckUC_FinishedCheckingNetFrameworks")}\n";
            NetFxCheckUc.LinkButtonIsEnabled = true;
        }

        #region Checks for 2013 version
        /// <summary>
        /// Each 2013 RunCheck handler awaits its own check method; the 2010 handlers below follow
        /// the same pattern.
        /// </summary>
        private async void OfficeCore13Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Core13RunCheck();
        }

        private async void OfficeWord13Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Word13RunCheck();
        }

        private async void OfficeExcel13Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Excel13RunCheck();
        }

        private async void OfficePowerPoint13Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await PowerPoint13RunCheck();
        }

        private async void OfficeOutlook13Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Outlook13RunCheck();
        }

        private async void OfficeAccess13Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Access13RunCheck();
        }

        private async void OfficeAccessDao13Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await AccessDao13RunCheck();
        }

        /// <summary>
        /// Runs CheckPiaCore for "2013" on a thread-pool thread and maps true to Success and false
        /// to Failed; an exception sets Undetermined and is logged, so a probe that throws is kept
        /// apart from one that reports false.
        /// </summary>
        private async Task Core13RunCheck()
        {
            // Shows the working text and appends it to the history log before the button is
            // disabled; the 2013 and 2010 entries are appended without a line break.
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Core13RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Core13RunCheck_WorkingString}";
            // Keeps this control from starting a second run while the probe is in flight.
            OfficeCore13Uc.LinkButtonIsEnabled = false;
            try
            {
                // CheckPiaCore is synchronous, so Task.Run keeps the UI thread responsive; the
                // await resumes on the UI thread before the view model is touched.
                var res = await Task.Run(() => SysCheckHelper.CheckPiaCore("2013"));
                ViewModel.OfficeCore13.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                // Undetermined marks that the probe threw, as opposed to Failed for a false
                // result.
                ViewModel.OfficeCore13.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Core13RunCheck_ErrorString, ex);
            }
            // Re-enabled after both the success and the error path, because the catch swallows the
            // exception.
            OfficeCore13Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Core13RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Core13RunCheck_FinishCheckString}";
        }

        /// <summary>
        /// Same steps as Core13RunCheck, probing CheckPiaWord for "2013" and updating OfficeWord13.
        /// </summary>
        private async Task Word13RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Word13RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Word13RunCheck_WorkingString}";
            OfficeWord13Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaWord("2013"));
                ViewModel.OfficeWord13.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeWord13.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Word13RunCheck_ErrorString, ex);
            }
            OfficeWord13Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Word13RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Word13RunCheck_FinishCheckString}";
        }

        /// <summary>
        /// Same steps as Core13RunCheck for CheckPiaExcel "2013"; here the error is logged before
        /// the state is set, which changes nothing visible because both happen before the button is
        /// re-enabled.
        /// </summary>
        private async Task Excel13RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Excel13RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Excel13RunCheck_WorkingString}";
            OfficeExcel13Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaExcel("2013"));
                ViewModel.OfficeExcel13.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                _logger.LogE(GlobalRsrc.SystemCheck_Excel13RunCheck_ErrorString, ex);
                ViewModel.OfficeExcel13.State = ESysCheckItemState.Undetermined;
            }
            OfficeExcel13Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Excel13RunCheck_FinsihCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Excel13RunCheck_FinsihCheckString}";
        }

        /// <summary>
        /// Same steps as Core13RunCheck, probing CheckPiaPowerPoint for "2013" and updating
        /// OfficePowerPoint13.
        /// </summary>
        private async Task PowerPoint13RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_PowerPoint13RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_PowerPoint13RunCheck_WorkingString}";
            OfficePowerPoint13Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaPowerPoint("2013"));
                ViewModel.OfficePowerPoint13.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficePowerPoint13.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_PowerPoint13RunCheck_ErrorString, ex);
            }
            OfficePowerPoint13Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_PowerPoint13RunCheck_FinsihCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_PowerPoint13RunCheck_FinsihCheckString}";
        }

        /// <summary>
        /// Same steps as Core13RunCheck, probing CheckPiaOutlook for "2013" and updating
        /// OfficeOutlook13.
        /// </summary>
        private async Task Outlook13RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Outlook13RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Outlook13RunCheck_WorkingString}";
            OfficeOutlook13Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaOutlook("2013"));
                ViewModel.OfficeOutlook13.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeOutlook13.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Outlook13RunCheck_ErrorString, ex);
            }
            OfficeOutlook13Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Outlook13RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Outlook13RunCheck_FinishCheckString}";
        }

        /// <summary>
        /// Same steps as Core13RunCheck, probing CheckPiaAccess for "2013" and updating
        /// OfficeAccess13.
        /// </summary>
        private async Task Access13RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Access13RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Access13RunCheck_WorkingString}";
            OfficeAccess13Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaAccess("2013"));
                ViewModel.OfficeAccess13.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeAccess13.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Access13RunCheck_ErrorString, ex);
            }
            OfficeAccess13Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Access13RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Access13RunCheck_FinishCheckString}";
        }

        /// <summary>
        /// Same steps as Core13RunCheck, probing CheckPiaAccessDao for "2013" and updating
        /// OfficeAccessDao13.
        /// </summary>
        private async Task AccessDao13RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_AccessDao13RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_AccessDao13RunCheck_WorkingString}";
            OfficeAccessDao13Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaAccessDao("2013"));
                ViewModel.OfficeAccessDao13.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeAccessDao13.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_AccessDao13RunCheck_ErrorString, ex);
            }
            OfficeAccessDao13Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_AccessDao13RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_AccessDao13RunCheck_FinishCheckString}";
        }
        #endregion

        #region Checks for 2010 version
        /// <summary>
        /// The 2010 handlers mirror the 2013 ones; each awaits its check method, which passes
        /// "2010" to the same SysCheckHelper probe.
        /// </summary>
        private async void OfficeCore10Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Core10RunCheck();
        }

        private async void OfficeWord10Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Word10RunCheck();
        }

        private async void OfficeExcel10Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Excel10RunCheck();
        }

        private async void OfficePowerPoint10Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await PowerPoint10RunCheck();
        }

        private async void OfficeOutlook10Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {

            await Outlook10RunCheck();
           
        }

        private async void OfficeAccess10Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await Access10RunCheck();
            
        }

        private async void OfficeAccessDao10Uc_OnRunCheck(object sender, RoutedEventArgs e)
        {
            await AccessDao10RunCheck();
        }
        /// <summary>
        /// Same steps as Core13RunCheck with the version string "2010", writing OfficeCore10; only
        /// the version argument and the controls and resource keys differ.
        /// </summary>
        private async Task Core10RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Core10RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Core10RunCheck_WorkingString}";
            OfficeCore10Uc.LinkButtonIsEnabled = false;
            try
            {
                // The version is passed as the string "2010", the same form the 2013 checks use
                // with "2013".
                var res = await Task.Run(() => SysCheckHelper.CheckPiaCore("2010"));
                ViewModel.OfficeCore10.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeCore10.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Core10RunCheck_ErrorString, ex);
            }
            OfficeCore10Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Core10RunCheck_FinsihCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Core10RunCheck_FinsihCheckString}";
        }

        /// <summary>
        /// Same steps as Core10RunCheck, probing CheckPiaWord for "2010" and updating OfficeWord10.
        /// </summary>
        private async Task Word10RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Word10RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Word10RunCheck_WorkingString}";
            OfficeWord10Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaWord("2010"));
                ViewModel.OfficeWord10.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeWord10.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Word10RunCheck_ErrorString, ex);
            }
            OfficeWord10Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Word10RunCheck_FinishString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Word10RunCheck_FinishString}";
        }

        /// <summary>
        /// Same steps as Core10RunCheck, probing CheckPiaExcel for "2010" and updating
        /// OfficeExcel10.
        /// </summary>
        private async Task Excel10RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Excel10RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Excel10RunCheck_WorkingString}";
            OfficeExcel10Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaExcel("2010"));
                ViewModel.OfficeExcel10.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeExcel10.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Excel10RunCheck_ErrorString, ex);
            }
            OfficeExcel10Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Excel10RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Excel10RunCheck_FinishCheckString}";
        }

        /// <summary>
        /// Same steps as Core10RunCheck, probing CheckPiaPowerPoint for "2010" and updating
        /// OfficePowerPoint10.
        /// </summary>
        private async Task PowerPoint10RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_PowerPoint10RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_PowerPoint10RunCheck_WorkingString}";
            OfficePowerPoint10Uc.LinkButtonIsEnabled = false;
            try
            {                
                var res = await Task.Run(() => SysCheckHelper.CheckPiaPowerPoint("2010"));
                ViewModel.OfficePowerPoint10.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficePowerPoint10.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_PowerPoint10RunCheck_ErrorString, ex);
            }
            OfficePowerPoint10Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_PowerPoint10RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_PowerPoint10RunCheck_FinishCheckString}";
        }

        /// <summary>
        /// Same steps as Core10RunCheck, probing CheckPiaOutlook for "2010" and updating
        /// OfficeOutlook10.
        /// </summary>
        private async Task Outlook10RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Outlook10RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Outlook10RunCheck_WorkingString}";
            OfficeOutlook10Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaOutlook("2010"));
                ViewModel.OfficeOutlook10.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;

            }
            catch (Exception ex)
            {
                ViewModel.OfficeOutlook10.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Outlook10RunCheck_ErrorString, ex);
            }
            OfficeOutlook10Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Outlook10RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Outlook10RunCheck_FinishCheckString}";
        }

        /// <summary>
        /// Same steps as Core10RunCheck, probing CheckPiaAccess for "2010" and updating
        /// OfficeAccess10.
        /// </summary>
        private async Task Access10RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Access10RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Access10RunCheck_WorkingString}";
            OfficeAccess10Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaAccess("2010"));
                ViewModel.OfficeAccess10.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeAccess10.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_Access10RunCheck_ErrorString, ex);
            }
            OfficeAccess10Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_Access10RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_Access10RunCheck_FinishCheckString}";
        }

        /// <summary>
        /// Same steps as Core10RunCheck, probing CheckPiaAccessDao for "2010" and updating
        /// OfficeAccessDao10.
        /// </summary>
        private async Task AccessDao10RunCheck()
        {
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_AccessDao10RunCheck_WorkingString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_AccessDao10RunCheck_WorkingString}";
            OfficeAccessDao10Uc.LinkButtonIsEnabled = false;
            try
            {
                var res = await Task.Run(() => SysCheckHelper.CheckPiaAccessDao("2010"));
                ViewModel.OfficeAccessDao10.State = res ? ESysCheckItemState.Success : ESysCheckItemState.Failed;
            }
            catch (Exception ex)
            {
                ViewModel.OfficeAccessDao10.State = ESysCheckItemState.Undetermined;
                _logger.LogE(GlobalRsrc.SystemCheck_AccessDao10RunCheck_ErrorString, ex);
            }
            OfficeAccessDao10Uc.LinkButtonIsEnabled = true;
            TxtUpdateUser.Text = GlobalRsrc.SystemCheck_AccessDao10RunCheck_FinishCheckString;
            TasksHistory += $"{GlobalRsrc.SystemCheck_AccessDao10RunCheck_FinishCheckString}";
        }
        #endregion

        #region Tasks check
        /// <summary>
        /// Calls RestoreOutlookValues for "14" and then "15" on a thread-pool thread, ignoring any
        /// exception, and then shows the finished text whether or not either call succeeded.
        /// </summary>
        private async void CmdTaskRestoreOutlook_OnClick(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until the background work ends, so the restore cannot be
            // started twice at once.
            CmdTaskRestoreOutlook.IsEnabled = false;
            TxtUpdateUser.Text = ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_CmdTaskRestoreOutlook_Start");
            // All exceptions are caught inside the lambda, so this await completes normally and
            // the lines after it always run.
            await Task.Run(() =>
            {
                try
                {
                    // Constructed inside the outer try, so an exception from the constructor is
                    // swallowed too and neither restore call runs.
                    var outlookHandle = new OutlookHandle();
                    try
                    {
                        // Each version sits in its own try so a failure for "14" does not stop the
                        // call for "15".
                        outlookHandle.RestoreOutlookValues(ClientSettings.Instance.Language, "14");
                    }
                    catch
                    {
                        // not important if fails.
                    }

                    try
                    {
                        outlookHandle.RestoreOutlookValues(ClientSettings.Instance.Language, "15");
                    }
                    catch (Exception)
                    {
                        //not important if fails
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The callback body is empty, so posting it to the dispatcher changes no
                    // state; the visible updates happen after the await instead.
                    Action callbackFinished = () =>
                    {
                        
                    };
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, callbackFinished);
                }

            });

            // Runs on the UI thread after the background work has finished.
            TxtUpdateUser.Text = ResourceManagerService.GetResourceString("GlobalRsrc", "SystemCheck_CmdTaskRestoreOutlook_Finished");
            CmdTaskRestoreOutlook.IsEnabled = true;
        }

        /// <summary>
        /// Asks for a target file, writes the SysCheckHelper.GetLoggingString text to it on a
        /// background thread, and reports progress in TxtUpdateUser; every path re-enables the
        /// button.
        /// </summary>
        private async void CmdTaskSaveSysChecks_OnClick(object sender, RoutedEventArgs e)
        {
            CmdTaskSaveSysChecks.IsEnabled = false;
            // The dialog opens in the current user's desktop folder.
            var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var myDateTime = DateTime.Now.Date;

            // The name uses today's short date in the current culture, so its separators depend on
            // that culture's date format.
            var proposedFileName = $"obvivan_systemcheck_{myDateTime.Date.ToShortDateString()}";
            // Only "/" is replaced with "-", since a slash would act as a path separator in the
            // file name; a culture that uses dots keeps them.
            proposedFileName = proposedFileName.Replace("/", "-");

            // CheckFileExists false lets the user name a new file, and DefaultExt adds .gmx when
            // the name has no extension.
            var sfDialog = new SaveFileDialog
            {
                CheckFileExists = false,
                DefaultExt = "gmx",
                InitialDirectory = desktopFolder,
                FileName = proposedFileName,
                Title = "Save ObviVan System Check Data",
                Filter = "ObviVan Document (.gmx)|*.gmx",
                ValidateNames = false
            };

            try
            {
                // ShowDialog returns a nullable bool; both false and null count as cancelled.
                var dlgResult = sfDialog.ShowDialog();
                // Only an explicit confirmation starts the write; cancelling just re-enables the
                // button.
                if (dlgResult == true)
                {
                    TxtUpdateUser.Text = WorkingString;
                    // The logging text is both built and written on a pool thread, so a slow
                    // GetLoggingString does not block the UI.
                    await Task.Factory.StartNew(() =>
                    {
                        File.WriteAllText(sfDialog.FileName, SysCheckHelper.GetLoggingString());
                    });
                    TxtUpdateUser.Text = FinishedString;
                    // Re-enabled on each branch and in the catch, so the button is usable again
                    // after success, cancel or failure.
                    CmdTaskSaveSysChecks.IsEnabled = true;
                }
                else
                {
                    CmdTaskSaveSysChecks.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own message, for example a write or access error from WriteAllText.
                TxtUpdateUser.Text = (ex.InnerException ?? ex).Message;
                CmdTaskSaveSysChecks.IsEnabled = true;
            }
        }

        /// <summary>
        /// Deletes the sample documents user directory and shows FinishedString on success; a false
        /// result and a thrown exception both show the same error text.
        /// </summary>
        private async void CmdTaskDeleteDir_OnClick(object sender, RoutedEventArgs e)
        {
            CmdTaskDeleteDir.IsEnabled = false;
            // Shows the working text before the await, so it is visible while the delete runs.
            TxtUpdateUser.Text = WorkingString;
            try
            {
                // The helper returns false when the directory is still there after the delete.
                var deleted = await FileIoHelper.DeleteSampleDocsUserDirectoryAsync();
                // A false result means the directory is still present, so the same error text as
                // the exception path is shown.
                TxtUpdateUser.Text = deleted ? FinishedString : GlobalRsrc.SystemCheck_CmdTaskDeleteDir_OnClick_DeleteSampleDocsErrorString;
            }
            catch (Exception)
            {
                // The exception itself is not shown or logged here; only the fixed error text is
                // displayed.
                TxtUpdateUser.Text = GlobalRsrc.SystemCheck_CmdTaskDeleteDir_OnClick_DeleteSampleDocsErrorString;
            }
            // Re-enabled after both the success and the error path.
            CmdTaskDeleteDir.IsEnabled = true;
        }

        /// <summary>
        /// Closes the dialog with a positive result for the code that opened it.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened through ShowDialog and returns true from
            // that call.
            DialogResult = true;
        } 
        #endregion
        #endregion

        #region private methods

        /// <summary>
        /// Awaits every check together; each method runs on the UI thread until its first await, so
        /// the methods start in list order and their probes then overlap on the thread pool.
        /// </summary>
        private async Task RunAllChecks()
        {
            // The list holds all seventeen check methods; the NetFx one contains no await and has
            // already finished when its task is added, and the others report in whatever order
            // their probes complete, so TxtUpdateUser ends on the last one to finish.
            await Task.WhenAll(new List<Task> { OnInternetCheck_OnRunCheck(), OnFlashCheckUC_OnRunCheck(), OnNetFxCheckUC_OnRunCheck(), Core10RunCheck(), Word10RunCheck(), Excel10RunCheck(), PowerPoint10RunCheck(), Outlook10RunCheck(), Access10RunCheck(), AccessDao10RunCheck(), Core13RunCheck(), Word13RunCheck(), Excel13RunCheck(), PowerPoint13RunCheck(), Outlook13RunCheck(), Access13RunCheck(), AccessDao13RunCheck() });
        }
        #endregion
    }
}
