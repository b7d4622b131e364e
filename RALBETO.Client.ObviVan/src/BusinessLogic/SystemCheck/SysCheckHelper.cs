/*
 * Gathers diagnostics about the running process and machine: code-access permission demands,
 * environment facts, installed .NET Framework entries read from the NDP registry branch, PIA
 * checks, FlashPlayer registry entries, and whether a remote server answers. Most registry probes
 * open HKEY_LOCAL_MACHINE through RegistryView.Default, walk subkeys and write fixed-width text
 * into a StringBuilder, and many turn caught exceptions into report lines or false instead of
 * throwing. GetLoggingString composes the synchronous reports and blocks on the Flash listing task
 * to build one log block separated by banners. The async members run the same blocking registry
 * work as tasks via Task.Factory.StartNew, or adapt the event-based WebClient and Ping completions
 * to tasks with TaskCompletionSource. No mutable state is shared, because each call opens and
 * reads its own keys.
 */
using Microsoft.Win32;
using RALBETO.Client.Common;
using RALBETO.Client.Models.Enum;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RALBETO.Client.ObviVan.BusinessLogic.SystemCheck
{
    /// <summary>
    ///     Security 
    ///     Performance 
    /// </summary>
    public static class SysCheckHelper
    {
        /// <summary>
        /// Outside RegistryHelper this hive name appears only in the exception messages of the .NET
        /// Framework listings. The nested class has its own copies, which it uses to build
        /// permission paths.
        /// </summary>
        private const string LocalMachine = "HKEY_LOCAL_MACHINE";
        private const string CurrentUser = "HKEY_CURRENT_USER";

        /// <summary>
        /// Answers registry access questions with code-access permission demands rather than by
        /// opening keys. The one exception is GetPermissionsForKey, which first does a single
        /// Registry.GetValue lookup.
        /// </summary>
        internal static class RegistryHelper
        {
            /// <summary>
            /// Read/write result of GetPermissionsForKey. The setters are private, so only the
            /// constructor assigns the properties. default(KeyPermissions) has both flags false and
            /// KeyChecked null.
            /// </summary>
            internal struct KeyPermissions
            {
                /// <summary>
                /// The : this() call zero-initialises the struct first. Older C# compilers require
                /// that before property setters may be called on a struct inside its constructor.
                /// </summary>
                public KeyPermissions(bool readAccess, bool writeAccess, string keyChecked = "")
                    : this()
                {
                    ReadAccess = readAccess;
                    WriteAccess = writeAccess;
                    KeyChecked = keyChecked;
                }

                public bool WriteAccess { get; private set; }
                public bool ReadAccess { get; private set; }
                public string KeyChecked { get; private set; }
            }

            /// <summary>
            /// These are full hive names as they prefix registry paths. The two Has... methods
            /// append \SOFTWARE to form the demanded path, for example HKEY_LOCAL_MACHINE\SOFTWARE.
            /// </summary>
            private const string LocalMachine = "HKEY_LOCAL_MACHINE";
            private const string CurrentUser = "HKEY_CURRENT_USER";
            private const string ClassesRoot = "HKEY_CLASSES_ROOT";
            private const string Users = "HKEY_USERS";
            private const string CurrentConfig = "HKEY_CURRENT_CONFIG";

            /// <summary>
            /// Returns true when a demand for full registry permission on
            /// HKEY_LOCAL_MACHINE\SOFTWARE succeeds, and false on any exception. The demand tests
            /// the code-access permission granted to the calling code, so it neither opens the key
            /// nor reads its access control list.
            /// </summary>
            public static bool HasAccessToLocalMachine()
            {
                var permission = new RegistryPermission(RegistryPermissionAccess.AllAccess,
                    $"{LocalMachine}\\SOFTWARE");
                try
                {
                    permission.Demand();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            /// <summary>
            /// Same check as HasAccessToLocalMachine, made against HKEY_CURRENT_USER\SOFTWARE
            /// instead.
            /// </summary>
            public static bool HasAccessToCurrentUser()
            {
                var permission = new RegistryPermission(RegistryPermissionAccess.AllAccess,
                    $"{CurrentUser}\\SOFTWARE");
                try
                {
                    permission.Demand();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            /// <summary>
            /// Reports read and write permission for a full key path such as
            /// HKEY_CURRENT_USER\Software\X. The path must contain a backslash: without one,
            /// IndexOf gives -1 and Remove(-1) throws ArgumentOutOfRangeException, which neither
            /// catch handles, so it reaches the caller. The returned struct carries only the two
            /// flags; the path is not passed into KeyChecked.
            /// </summary>
            public static KeyPermissions GetPermissionsForKey(string key)
            {
                // Reads the permission for the local machine moslty for testing
                var read = false;
                var write = false;
                // The read demand pairs Read access with AccessControlActions.View, and the write
                // demand pairs Write with Change. Each demand therefore also covers the matching
                // access-control action on the key.
                var registryReadPermission = new RegistryPermission(RegistryPermissionAccess.Read,
                    AccessControlActions.View, key);
                var registryWritePermission = new RegistryPermission(RegistryPermissionAccess.Write,
                    AccessControlActions.Change, key);

                try
                {
                    //So the code below checks to see if the key has a value before we do the Demand() which throws a Security Exception: Request For Permission
                    // If it does throw the Demand() tests in catchs both the read and if that fails we do another set of Catches for the write
                    var possibleKey = key.Remove(key.IndexOf('\\'));
                    // possibleKey is the hive part before the first backslash (HKEY_CURRENT_USER
                    // in the example above) and is used as the value name. GetValue returns null
                    // when the key is missing and "NA" when the key exists without that value. A
                    // path that does not start with a valid hive makes GetValue throw
                    // ArgumentException, which escapes. A SecurityException here skips the read
                    // demand and leaves read false.
                    var possibleValue = Registry.GetValue(key, possibleKey, "NA");

                    if ((string) possibleValue != "NA" || possibleValue != null)
                    {
                        read = true;
                    }

                    // Whatever the lookup above set, this demand decides the outcome: success sets
                    // read true, and a SecurityException resets it to false.
                    registryReadPermission.Demand();
                    read = true;
                }
                catch (SecurityException)
                {
                    read = false;
                }

                // The write check sits in its own try so a failed read demand cannot skip it. Any
                // exception type counts as no write access.
                try
                {
                    registryWritePermission.Demand();
                    write = true;
                }
                catch (Exception)
                {
                    write = false;
                }

                return new KeyPermissions(read, write);
            }
        }


        /// <summary>
        /// Reads whether the domain's default grant set is unrestricted. Any exception along the
        /// ApplicationTrust property chain yields false instead of propagating.
        /// </summary>
        public static bool IsFullTrust()
        {
            var isFullTrust = false;

            try
            {
                isFullTrust = AppDomain.CurrentDomain.ApplicationTrust.DefaultGrantSet.PermissionSet.IsUnrestricted();
            }
            catch (Exception)
            {
                isFullTrust = false;
            }

            return isFullTrust;
        }

        /// <summary>
        /// Demands unrestricted SecurityPermission on every get, so each read re-runs the demand. A
        /// failure of any exception type leaves state false.
        /// </summary>
        public static bool IsSecurityPermissionUnrestricted
        {
            get
            {
                var permission = new SecurityPermission(PermissionState.Unrestricted);

                var state = false;

                try
                {
                    permission.Demand();
                    state = true;
                }
                catch (Exception)
                {
                    // Some kind of security exception?
                }

                return state;
            }
        }

        /// <summary>
        /// Demands a SecurityPermission for one flag and returns true if the demand succeeds.
        /// Construction sits inside the try as well, so an invalid flag value is also reported as
        /// false. The nullable result is never null on any path here.
        /// </summary>
        public static bool? HasSecurityPermissionFlag(SecurityPermissionFlag flag)
        {
            bool? ret = true;

            try
            {
                var permission = new SecurityPermission(flag);

                permission.Demand();
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns the runtime's OS version text, the same text EnvironmentInfo prints under OS
        /// Version through OperatingSystem.ToString.
        /// </summary>
        public static string OSVersion()
        {

            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// Builds one line per fact, with the label right-aligned in 14 characters and the value
        /// left-aligned in 20. Alignment pads but never truncates: "Machine Name" gets two leading
        /// spaces, while the 16-character User Domain Name label runs past the column. If a
        /// property throws, the lines already written stay and the exception message follows them.
        /// </summary>
        public static string EnvironmentInfo()
        {
            var sb = new StringBuilder();

            try
            {
                sb.AppendLine($"{"Machine Name",14}:  {Environment.MachineName,-20}");
                sb.AppendLine($"{"Processor #",14}:  {Environment.ProcessorCount,-20}");
                sb.AppendLine($"{"OS Version",14}:  {Environment.OSVersion,-20}");
                sb.AppendLine($"{"64-bit OS",14}:  {Environment.Is64BitOperatingSystem,-20}");
                sb.AppendLine($"{"64-bit Process",14}:  {Environment.Is64BitProcess,-20}");
                // Integer division truncates. For example, a working set of 157,286,400 bytes
                // divides to 153,600 and then to 150, printing as 150MB.
                sb.AppendLine($"{"Working Set",14}:  {Environment.WorkingSet / 1024 / 1024 + "MB",-20}");
                sb.AppendLine($"{"CLR Version",14}:  {Environment.Version,-20}");
                sb.AppendLine($"{"System32 at",14}:  {Environment.SystemDirectory,-20}");
                sb.AppendLine($"{"User Domain Name",14}:  {Environment.UserDomainName,-20}");
                sb.AppendLine($"{"User Name",14}:  {Environment.UserName,-20}");
            }
            catch (Exception ex)
            {
                sb.AppendLine($"Exception: {ex.Message}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Concatenates five sections, each under a 50-character banner: environment, .NET
        /// Framework entries, the 2013 PIA checks, the 2010 PIA checks, then the Flash listing. The
        /// sections run one after another, so the call takes as long as all the registry and PIA
        /// checks combined.
        /// </summary>
        public static string GetLoggingString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("".PadLeft(50, '-'));
            // The title line is also 50 wide. " System Info" is 12 characters, padded left with 18
            // dashes to reach 30, and " " padded right to 20 adds one space and 19 dashes.
            sb.AppendLine(" System Info".PadLeft(30, '-') + " ".PadRight(20, '-'));
            sb.AppendLine("".PadLeft(50, '-'));
            sb.AppendLine(EnvironmentInfo());

            sb.AppendLine();
            sb.AppendLine("".PadLeft(50, '-'));
            sb.AppendLine(" NetFx Framework".PadLeft(30, '-') + " ".PadRight(20, '-'));
            sb.AppendLine("".PadLeft(50, '-'));
            sb.AppendLine(GetNetFwVersions());

            sb.AppendLine();
            sb.AppendLine("".PadLeft(50, '-'));
            sb.AppendLine(" Office 2013".PadLeft(30, '-') + " ".PadRight(20, '-'));
            sb.AppendLine("".PadLeft(50, '-'));
            sb.AppendLine(LogInstalledOfficeApps13());

            sb.AppendLine();
            sb.AppendLine("".PadLeft(50, '-'));
            sb.AppendLine(" Office 2010".PadLeft(30, '-') + " ".PadRight(20, '-'));
            sb.AppendLine("".PadLeft(50, '-'));
            sb.AppendLine(LogInstalledOfficeApps10());

            sb.AppendLine();
            sb.AppendLine("".PadLeft(50, '-'));
            sb.AppendLine(" FlashPlayer".PadLeft(30, '-') + " ".PadRight(20, '-'));
            sb.AppendLine("".PadLeft(50, '-'));
            // Result blocks this thread until the background scan finishes. An exception that the
            // task's catches do not handle surfaces here wrapped in an AggregateException.
            sb.AppendLine(AllFlashVersionsAsync().Result);

            sb.AppendLine();

            return sb.ToString();
        }


        /// <summary>
        /// Each CheckPia method trims the version text and passes it, with one EOfficeApp member,
        /// to CheckOfficeGAC.CheckInstalledPIA. A null version throws NullReferenceException before
        /// that call is made.
        /// </summary>
        public static bool CheckPiaCore(string version)
        {
            return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Core, version.Trim());
        }

        public static bool CheckPiaWord(string version)
        {
            return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Word, version.Trim());
        }

        public static bool CheckPiaPowerPoint(string version)
        {
            return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.PowerPoint, version.Trim());
        }

        public static bool CheckPiaExcel(string version)
        {
            return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Excel, version.Trim());
        }

        public static bool CheckPiaAccess(string version)
        {
            return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Access, version.Trim());
        }

        public static bool CheckPiaAccessDao(string version)
        {
            return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.AccessDao, version.Trim());
        }

        public static bool CheckPiaOutlook(string version)
        {
            return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Outlook, version.Trim());
        }

        /// <summary>
        /// Formats the seven 2013 checks, one per line, with labels right-aligned in 20 characters
        /// and True or False left-aligned in 7, then adds a blank line. Each call passes the year
        /// string rather than an assembly version.
        /// </summary>
        private static string LogInstalledOfficeApps13()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"{"Office 13 Core",20}:  {CheckPiaCore("2013"),-7}");
            sb.AppendLine($"{"Office 13 Word",20}:  {CheckPiaWord("2013"),-7}");
            sb.AppendLine($"{"Office 13 Excel",20}:  {CheckPiaExcel("2013"),-7}");
            sb.AppendLine($"{"Office 13 Outlook",20}:  {CheckPiaOutlook("2013"),-7}");
            sb.AppendLine($"{"Office 13 PowerPoint",20}:  {CheckPiaPowerPoint("2013"),-7}");
            sb.AppendLine($"{"Office 13 Access",20}:  {CheckPiaAccess("2013"),-7}");
            sb.AppendLine($"{"Office 13 Access DAO",20}:  {CheckPiaAccessDao("2013"),-7}");

            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Same seven checks and layout as LogInstalledOfficeApps13, using the year 2010.
        /// </summary>
        private static string LogInstalledOfficeApps10()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"{"Office 10 Core",20}:  {CheckPiaCore("2010"),-7}");
            sb.AppendLine($"{"Office 10 Word",20}:  {CheckPiaWord("2010"),-7}");
            sb.AppendLine($"{"Office 10 Excel",20}:  {CheckPiaExcel("2010"),-7}");
            sb.AppendLine($"{"Office 10 Outlook",20}:  {CheckPiaOutlook("2010"),-7}");
            sb.AppendLine($"{"Office 10 PowerPoint",20}:  {CheckPiaPowerPoint("2010"),-7}");
            sb.AppendLine($"{"Office 10 Access",20}:  {CheckPiaAccess("2010"),-7}");
            sb.AppendLine($"{"Office 10 Access DAO",20}:  {CheckPiaAccessDao("2010"),-7}");

            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// On a background task, lists the CurrentVersion and Version values of every subkey, under
        /// the key opened below, that holds at least one value. A missing parent key gives an empty
        /// string. The five caught exception types end the scan with one message line after
        /// whatever was already written; any other exception faults the returned task.
        /// </summary>
        public static Task<string> AllFlashVersionsAsync()
        {
                // Proccess timely
            return Task.Factory.StartNew(() =>
            {
                var sb = new StringBuilder();

                try
                {
                    // RegistryView.Default follows the process bitness, so a 32-bit process on
                    // 64-bit Windows reads the redirected 32-bit view. OpenSubKey returns null for
                    // a missing key, which the null-conditional below absorbs.
                    using (
                        // This registry path seems to be shared between 32 and 64 bit machines
                        var macromedia =
                            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                                .OpenSubKey(@"SOFTWARE\Macromedia\"))
                    {
                        // GetSubKeyNames lists only immediate children. When the key is missing,
                        // macroSubs stays null and nothing is written.
                        var macroSubs = macromedia?.GetSubKeyNames();

                        if (macroSubs != null)
                        {
                            foreach (var key in macroSubs)
                            {
                                // Each subkey is opened read-only and disposed at the end of its
                                // iteration, so only one subkey handle is open at a time.
                                using (var subKey = macromedia.OpenSubKey(key, false))
                                {
                                    // Ensure the key we'r checking is open and has values
                                    if ((subKey == null) || subKey.ValueCount <= 0) continue;

                                    var currentVersion = subKey.GetValue("CurrentVersion");
                                    var version = subKey.GetValue("Version");

                                    // A subkey holding both values gets its name written twice,
                                    // once before each value line. Value labels are right-aligned
                                    // in 12 characters.
                                    if (currentVersion != null)
                                    {
                                        sb.AppendLine(key);
                                        sb.AppendLine($"{"Current Ver",12}:  {currentVersion,-20}");
                                    }
                                    if (version != null)
                                    {
                                        sb.AppendLine(key);
                                        sb.AppendLine($"{"Version",12}:  {version,-20}");
                                    }
                                }
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException un)
                {
                    sb.AppendLine(
                        $"Exception! The user does not have the necessary registry rights. Message: {un.Message}");
                    //Does not have proper rights to the key
                }
                catch (SecurityException se)
                {
                    sb.AppendLine(
                        $"Exception! The user does not have the permissions required to perform this action. Message: {se.Message}");
                    //Does not have proper rights to the key
                }
                catch (ArgumentNullException an)
                {
                    sb.AppendLine($"Exception! {an.ParamName} argument is null");
                }
                catch (ArgumentException ae)
                {
                    sb.AppendLine($"Exception! {ae.ParamName} argument is invalid. ");
                }
                catch (ObjectDisposedException od)
                {
                    sb.AppendLine($"Exception! {od.ObjectName} is closed. Usually becasue the Registry Key is not open");
                }

                return sb.ToString();
            });
        }
        
        

        /// <summary>
        /// Reads CurrentVersion from the FlashPlayer key on a background task and returns it inside
        /// a sentence. It returns an empty string when the key is missing or the value is blank.
        /// Every exception is caught and returned as text prefixed with Exception!.
        /// </summary>
        public static Task<string> CurrentFlashPlayerVersionAsync()
        {
            // Process current version
            return Task.Factory.StartNew(() =>
            {
                var cv = "";
                try
                {
                    using (
                        // This registry path seems to be shared between 32 and 64 bit machines
                        var macromedia =
                            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                                .OpenSubKey(@"SOFTWARE\Macromedia\FlashPlayer\"))
                    {
                        if (macromedia != null)
                        {
                            var version = macromedia.GetValue("CurrentVersion");

                            // A missing CurrentVersion value leaves version null, so ToString
                            // throws here and the catch returns the exception text rather than an
                            // empty string.
                            if (!string.IsNullOrWhiteSpace(version.ToString()))
                            {
                                cv = $"FlashPlayerItem Current Version: {version}";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    cv = "Exception! " + ex.Message;
                }

                return cv;
            });
        }

        /// <summary>
        /// Returns true only when the FlashPlayer key exists and its CurrentVersion text is not
        /// blank.
        /// </summary>
        public static Task<bool> IsFlashPlayerInstalledAsync()
        {
            // Proccess timely
            return Task.Factory.StartNew(() =>
            {
                var ret = false;
                try
                {
                    using (
                        // This registry path seems to be shared between 32 and 64 bit machines
                        var macromediaFlashPlayer =
                            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                                .OpenSubKey(@"SOFTWARE\Macromedia\FlashPlayer\"))
                    {
                        // The && stops before GetValue when the key is missing. A missing value
                        // throws inside ToString instead, and the catch maps that, like every
                        // exception, to false.
                        if ((macromediaFlashPlayer != null) &&
                            !string.IsNullOrWhiteSpace(macromediaFlashPlayer.GetValue("CurrentVersion").ToString()))
                        {
                            ret = true;
                        }
                    }
                }
                catch (Exception)
                {
                    ret = false;
                }

                return ret;
            });
        }
        /// <summary>
        /// Lists the value names, not their data, under the SafeVersions key, one per line. A
        /// missing key gives an empty string, and any exception appends a single line after the
        /// names already written.
        /// </summary>
        public static Task<string> AllFlashSafeVersionsAsync()
        {
            // Proccess timely
            return Task.Factory.StartNew(() =>
            {
                var sb = new StringBuilder();

                try
                {
                    using (
                        // This registry path seems to be shared between 32 and 64 bit machines
                        var macromediaFlashPlayer =
                            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                                .OpenSubKey(@"SOFTWARE\Macromedia\FlashPlayerItem\SafeVersions\"))
                    {
                        if (macromediaFlashPlayer != null)
                            foreach (var key in macromediaFlashPlayer.GetValueNames())
                            {
                                sb.AppendLine(key);
                            }
                    }
                }
                catch (Exception e)
                {
                    sb.AppendLine("Exception" + e.Message);
                }

                return sb.ToString();
            });
        }

        /// <summary>
        /// Walks the NDP branch one or two levels deep and writes a line for each installed .NET
        /// Framework entry. Only subkeys whose names start with a lowercase v are visited. Three
        /// registry failure types are reported as text. Other exceptions reach the caller, for
        /// example when a Version value is not a string and fails the cast.
        /// </summary>
        public static string GetNetFwVersions()
        {
            var sb = new StringBuilder();

            try
            {
                using (var ndpKey =
                    RegistryKey
                        .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                        .OpenSubKey(
                            @"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
                {
                    if (ndpKey != null)
                    {
                        foreach (var versionKeyName in ndpKey.GetSubKeyNames())
                        {
                            if (versionKeyName.StartsWith("v"))
                            {
                                var versionKey = ndpKey.OpenSubKey(versionKeyName);
                                if (versionKey != null)
                                {
                                    // The empty-string default stands for a missing value, so the
                                    // checks below compare against "". SP and Install go through
                                    // ToString so that a numeric Install of 1 compares equal to
                                    // "1".
                                    var version = (string) versionKey.GetValue("Version", "");
                                    var sp = versionKey.GetValue("SP", "").ToString();
                                    var install = versionKey.GetValue("Install", "").ToString();

                                    // At the version-key level there are three cases. No Install
                                    // value prints the name and version. Install 1 with an SP
                                    // value adds the SP number. Install present without SP, or any
                                    // Install other than 1, prints nothing here. For example, a
                                    // v2.0.50727 key with SP 2 and Install 1 prints its name
                                    // right-aligned in 11 columns, the version left-aligned in 14,
                                    // then SP 2.
                                    if (install == "")
                                    {
                                        sb.AppendLine($"{versionKeyName,11}:  {version,-14}");
                                    }
                                    else if (sp != "" && install == "1")
                                    {
                                        sb.AppendLine($"{versionKeyName,11}: {version,-14} SP {sp,1}");
                                    }

                                    // When the version key has no Version of its own, each child
                                    // subkey one level down is read instead, such as Client and
                                    // Full under v4. Each child gets its own line.
                                    if (version == "")
                                    {
                                        foreach (var subKeyName in versionKey.GetSubKeyNames())
                                        {
                                            var subKey = versionKey.OpenSubKey(subKeyName);
                                            version = (string) subKey.GetValue("Version", "");
                                            // sp is refreshed only when the child has a Version. A
                                            // child without one keeps the SP text of the previous
                                            // key or child.
                                            if (version != "") sp = subKey.GetValue("SP", "").ToString();
                                            install = subKey.GetValue("Install", "").ToString();

                                            // A child with no Install value prints under the
                                            // parent's name with its version right-aligned in 14,
                                            // unlike the indented lines below that use the child's
                                            // name.
                                            if (install == "")
                                            {
                                                sb.AppendLine($"{versionKeyName,11}: {version,14}");
                                            }
                                            else if (sp != "" && install == "1")
                                            {
                                                sb.AppendLine($"    {subKeyName,8}: {version,-14} SP {sp,1}");
                                            }
                                            else if (install == "1")
                                            {
                                                sb.AppendLine($"    {subKeyName,8}: {version,-14}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentException ar)
            {
                // Each catch appends one message line and keeps what was already written. The
                // result may therefore be a partial listing followed by the error.
                sb.AppendLine(
                    $"Exception! Maybe the RegistryView.Registry32 is not valid try a 64-bit view instead. Message: {ar.Message}");
            }

            catch (UnauthorizedAccessException ua)
            {
                sb.AppendLine($"Exception! Do not have proper rights to the {LocalMachine} Key. Message: {ua.Message}");
            }

            catch (SecurityException se)
            {
                sb.AppendLine($"Exception! Do not have access to the {LocalMachine} Key. Message: {se.Message}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Produces the same listing as GetNetFwVersions from the same NDP walk. It reads neither
        /// the Release value nor filters entries by version number.
        /// </summary>
        public static string NetFramework45OrLater()
        {
            var sb = new StringBuilder();

            try
            {
                using (
                    var ndpKey =
                        RegistryKey
                            .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                            .OpenSubKey(
                        @"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
                {
                    if (ndpKey != null)
                    {
                        foreach (var versionKeyName in ndpKey.GetSubKeyNames())
                        {
                            if (versionKeyName.StartsWith("v"))
                            {
                                var versionKey = ndpKey.OpenSubKey(versionKeyName);
                                if (versionKey != null)
                                {
                                    string version = (string) versionKey.GetValue("Version", "");
                                    string sp = versionKey.GetValue("SP", "").ToString();
                                    string install = versionKey.GetValue("Install", "").ToString();
                                    if (install == "") //no install info, must be later.
                                    {
                                        sb.AppendLine($"{versionKeyName,11}:  {version,-14}");
                                    }
                                    else
                                    {
                                        if (sp != "" && install == "1")
                                        {
                                            sb.AppendLine($"{versionKeyName,11}: {version,-14} SP {sp,1}");
                                        }
                                    }

                                    // A key that has its own Version is complete at this level.
                                    // Only keys without one fall through to the child loop.
                                    if (version != "")
                                    {
                                        continue;
                                    }
                                    foreach (var subKeyName in versionKey.GetSubKeyNames())
                                    {
                                        var subKey = versionKey.OpenSubKey(subKeyName);
                                        version = (string) subKey.GetValue("Version", "");
                                        // As in GetNetFwVersions, when this child lacks a Version,
                                        // sp carries over from the previous key or child.
                                        if (version != "") sp = subKey.GetValue("SP", "").ToString();
                                        install = subKey.GetValue("Install", "").ToString();
                                        if (install == "") //no install info, must be later.
                                        {
                                            sb.AppendLine($"{versionKeyName,11}: {version,14}");
                                        }

                                        else
                                        {
                                            if (sp != "" && install == "1")
                                            {
                                                sb.AppendLine(
                                                    $"    {subKeyName,8}: {version,-14} SP {sp,1}");
                                            }

                                            else if (install == "1")
                                            {
                                                sb.AppendLine(
                                                    $"    {subKeyName,8}: {version,-14}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentException ar)
            {
                sb.AppendLine(
                    $"Exception! Maybe the RegistryView.Registry32 is not valid try a 64-bit view instead. Message: {ar.Message}");
            }

            catch (UnauthorizedAccessException ua)
            {
                sb.AppendLine($"Exception! Do not have proper rights to the {LocalMachine} Key. Message: {ua.Message}");
            }

            catch (SecurityException se)
            {
                sb.AppendLine($"Exception! Do not have access to the {LocalMachine} Key. Message: {se.Message}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads the Release number of v4\Full from the 32-bit registry view and names the
        /// 4.5-family tier it reaches. The result is an empty string when the key is missing, when
        /// the value is missing (Convert.ToInt32 turns null into 0), when the number is zero or
        /// negative, or on any exception.
        /// </summary>
        private static string Get45or451FromRegistry()
        {
            try
            {
                using (
                    var ndpKey =
                        RegistryKey.
                        OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                            .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    if (ndpKey == null)
                    {
                        return "";
                    }
                    var releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));
                    if (releaseKey <= 0)
                    {
                        return "";
                    }
                    return CheckFor45DotVersion(releaseKey);

                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Tests thresholds from highest to lowest, so the first match is the newest tier reached;
        /// reordering would let a lower tier claim larger numbers. For example, 378758 fails 393273
        /// and 379893, passes 378675, and returns 4.5.1 or later.
        /// </summary>
        private static string CheckFor45DotVersion(int releaseKey)
        {
            if (releaseKey >= 393273) // 4.6 RC or later
            {
                return "4.6 RC or later";
            }

            if (releaseKey >= 379893)
            {
                return "4.5.2 or later";
            }

            if (releaseKey >= 378675)
            {
                return "4.5.1 or later";
            }

            if (releaseKey >= 378389)
            {
                return "4.5 or later";
            }

            // This should never happen, because this function is only called when version >= 4.5:
            return "No 4.5 or later version detected";
        }

        /// <summary>
        /// Runs the NDP walk on a background task with a different layout. Key names are
        /// left-aligned in 11 and followed by an arrow, and children are indented and left-aligned
        /// in 7. The three registry failure types become text; other exceptions fault the returned
        /// task.
        /// </summary>
        public static Task<string> GetNetFwVersionsAsync()
        {
            // Process timely
            return Task.Factory.StartNew(() =>
            {
                var sb = new StringBuilder();

                try
                {
                    using (
                        var ndpKey =
                            RegistryKey
                                .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                                .OpenSubKey(
                                    @"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
                    {
                        if (ndpKey != null)
                            foreach (var versionKeyName in ndpKey.GetSubKeyNames())
                            {
                                if (versionKeyName.StartsWith("v"))
                                {
                                    var versionKey = ndpKey.OpenSubKey(versionKeyName);
                                    if (versionKey != null)
                                    {
                                        var version = (string) versionKey.GetValue("Version", "");
                                        var sp = versionKey.GetValue("SP", "").ToString();
                                        var install = versionKey.GetValue("Install", "").ToString();
                                        if (install == "") //no install info, must be later.
                                            sb.AppendLine($"{versionKeyName,-11} -> {version,-14}");
                                        else
                                        {
                                            if (sp != "" && install == "1")
                                            {
                                                sb.AppendLine($"{versionKeyName,-11} -> {version,-14} SP {sp,1}");
                                            }
                                        }
                                        if (version != "")
                                        {
                                            continue;
                                        }
                                        foreach (var subKeyName in versionKey.GetSubKeyNames())
                                        {
                                            var subKey = versionKey.OpenSubKey(subKeyName);
                                            version = (string) subKey.GetValue("Version", "");
                                            // The same sp carry-over applies here: a child without
                                            // a Version keeps the previous SP text.
                                            if (version != "")
                                                sp = subKey.GetValue("SP", "").ToString();
                                            install = subKey.GetValue("Install", "").ToString();
                                            if (install == "") //no install info, must be later.
                                                sb.AppendLine($"{versionKeyName,-11} {version,14}");

                                            else
                                            {
                                                if (sp != "" && install == "1")
                                                {
                                                    sb.AppendLine($"    {subKeyName,-7} -> {version,-14} SP {sp,1}");
                                                }

                                                else if (install == "1")
                                                {
                                                    sb.AppendLine($"    {subKeyName,-7} -> {version,-14}");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                    }
                }
                catch (ArgumentException ar)
                {
                    sb.AppendLine(
                        $"Exception! Maybe the RegistryView.Registry32 is not valid try a 64-bit view instead. Message: {ar.Message}");
                }
                catch (UnauthorizedAccessException ua)
                {
                    sb.AppendLine(
                        $"Exception! Do not have proper rights to the {LocalMachine} Key. Message: {ua.Message}");
                }
                catch (SecurityException se)
                {
                    sb.AppendLine($"Exception! Do not have access to the {LocalMachine} Key. Message: {se.Message}");
                }

                return sb.ToString();
            });
        }

        /// <summary>
        /// Runs GetNetFwVersions on a task and reports true when any of its text contains 4.0. That
        /// can be a key name such as v4.0 or part of a version string, and exception lines are
        /// searched too.
        /// </summary>
        public static Task<bool> IsNetFx4InstalledAsync()
        {
            // Proccess timely
            return Task.Factory.StartNew(() => { return GetNetFwVersions().Contains("4.0"); });
        }

        /// <summary>
        ///     Check connectivity and access to the download server / web service
        /// </summary>
        public static Task<bool> CanConnectToObviVanAsync()
        {
            // Bridges the event-based download to a Task and holds the response body. The result
            // is true only when the body contains "ObviVanSuccessfulResponse". A failed or
            // cancelled download makes t.Result throw in the continuation, so the returned task
            // faults instead of giving false.
            var tcs = new TaskCompletionSource<string>();

            var checkUri = new Uri("http://www.portal.example/browsersms4.0/ConnectivityCheck.aspx");
            var client = new WebClient();

            // The handler is attached before DownloadStringAsync starts, so even a quick
            // completion finds it subscribed.
            client.DownloadStringCompleted += (sender, e) =>
            {
                // Error is checked before Cancelled. The Try setters leave the task unchanged,
                // rather than throwing, if a result was already set.
                if (e.Error != null) tcs.TrySetException(e.Error);
                else
                {
                    if (e.Cancelled) tcs.TrySetCanceled();
                    else tcs.TrySetResult(e.Result);
                }
            };

            // Passed as the download's user-state object. The completion handler reads only
            // e.Error, e.Cancelled and e.Result.
            var userToken = new AutoResetEvent(false);
            client.DownloadStringAsync(checkUri, userToken);

            // Wrap this in a Task for easy consumption
            return tcs.Task.ContinueWith(t => { return t.Result.Contains("ObviVanSuccessfulResponse"); });
        }


        /// <summary>
        ///     Check connectivity and return the ping
        /// </summary>
        public static Task<string> PingObvivan()
        {
            // Adapts Ping's event-based SendAsync to a task whose result is the reply's IPStatus
            // name, such as Success or TimedOut. A ping that gets no reply within the timeout
            // still completes with that status, while an error faults the task and a cancellation
            // cancels it.
            var tcsPing = new TaskCompletionSource<string>();

            var pingSender = new Ping();

            // Connect the event handler.
            pingSender.PingCompleted += (sender, e) =>
            {
                // The handler is subscribed before SendAsync below so the completion always has a
                // listener. Error takes precedence over Cancelled, as in the download check.
                if (e.Error != null) tcsPing.TrySetException(e.Error);
                else
                {
                    if (e.Cancelled) tcsPing.TrySetCanceled();
                    else tcsPing.TrySetResult(e.Reply.Status.ToString());
                }
            };

            // Sent along as the user-state object. Results come from the event arguments alone.
            var userToken = new AutoResetEvent(false);

            // Wait 5 seconds for a reply.
            var timeout = 5000;


            pingSender.SendAsync("www.portal.example", timeout, userToken);

            // Returned at once, before any reply arrives. Callers wait on this task to get the
            // status text.
            return tcsPing.Task;
        }
    }
}
