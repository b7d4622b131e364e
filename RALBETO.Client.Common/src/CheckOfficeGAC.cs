/*
 * Reports whether an Office interop assembly for the 2007, 2010 or 2013 release is installed. It
 * requires both that the DLL exists under the Windows assembly cache folders and that the runtime
 * can load it by its full display name. CheckInstalledPIA drives the check: GetAssemblyString
 * picks the display name, a switch on app and version picks the relative cache file, and the
 * delegate passes both to CheckOfficePIA. CheckOfficePIA builds the absolute path from winDir and
 * the per-release root folder. SetPaths is a separate entry that records a trimmed version and the
 * matching relative file for each app in private static properties shared by all callers.
 */
using System;
using RALBETO.Client.Models.Enum;
using System.IO;
using System.Reflection;

namespace RALBETO.Client.Common
{
    /// <summary>
    /// Lokon dehet sek mbekasik app office e gacod
    /// </summary>
    public static class CheckOfficeGAC
    {
        #region GAC's Assemblies

        /// <summary>
        /// Relative cache paths follow the layout Name\Version__PublicKeyToken\File and are
        /// appended to winDir plus one of the gacPath roots. Access, Excel, Office core, Outlook,
        /// PowerPoint and Word each have a 12.0, 14.0 and 15.0 entry, used for 2007, 2010 and 2013.
        /// </summary>
        private static readonly string gacAccess2007 =
            @"Microsoft.Office.Interop.Access\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll";
        private static readonly string gacAccess2010 =
            @"Microsoft.Office.Interop.Access\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll";
        private static readonly string gacAccess2013 =
            @"Microsoft.Office.Interop.Access\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll";

        /// <summary>
        /// ADODB and DAO have the same relative path for all three releases, so only the root
        /// folder chosen from the version string differs between their checks.
        /// </summary>
        private static readonly string gacAdodb2007 = @"ADODB\7.0.3300.0__b03f5f7f11d50a3a\ADODB.dll";
        private static readonly string gacAdodb2010 = @"ADODB\7.0.3300.0__b03f5f7f11d50a3a\ADODB.dll";
        private static readonly string gacAdodb2013 = @"ADODB\7.0.3300.0__b03f5f7f11d50a3a\ADODB.dll";

        private static readonly string gacDao2007 = @"dao\10.0.4504.0__31bf3856ad364e35\dao.dll";
        private static readonly string gacDao2010 = @"dao\10.0.4504.0__31bf3856ad364e35\dao.dll";
        private static readonly string gacDao2013 = @"dao\10.0.4504.0__31bf3856ad364e35\dao.dll";

        private static readonly string gacExcel2007 =
            @"Microsoft.Office.Interop.Excel\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";
        private static readonly string gacExcel2010 =
            @"Microsoft.Office.Interop.Excel\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";
        private static readonly string gacExcel2013 =
            @"Microsoft.Office.Interop.Excel\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";

        private static readonly string gacOffCore2007 = @"Office\12.0.0.0__71e9bce111e9429c\Office.dll";
        private static readonly string gacOffCore2010 = @"Office\14.0.0.0__71e9bce111e9429c\Office.dll";
        private static readonly string gacOffCore2013 = @"Office\15.0.0.0__71e9bce111e9429c\Office.dll";

        private static readonly string gacOutlook2007 =
            @"Microsoft.Office.Interop.Outlook\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll";
        private static readonly string gacOutlook2010 =
            @"Microsoft.Office.Interop.Outlook\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll";
        private static readonly string gacOutlook2013 =
            @"Microsoft.Office.Interop.Outlook\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll";

        /// <summary>
        /// These are the root folders under winDir: 2007 files are looked up under assembly\GAC,
        /// while 2010 and 2013 both use assembly\GAC_MSIL.
        /// </summary>
        private static readonly string gacPath07 = @"\assembly\GAC\";
        private static readonly string gacPath10 = @"\assembly\GAC_MSIL\";
        private static readonly string gacPath13 = @"\assembly\GAC_MSIL\";

        private static readonly string gacPower2007 =
            @"Microsoft.Office.Interop.PowerPoint\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll";
        private static readonly string gacPower2010 =
            @"Microsoft.Office.Interop.PowerPoint\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll";
        private static readonly string gacPower2013 =
            @"Microsoft.Office.Interop.PowerPoint\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll";

        private static readonly string gacWord2007 =
            @"Microsoft.Office.Interop.Word\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";
        private static readonly string gacWord2010 =
            @"Microsoft.Office.Interop.Word\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";
        private static readonly string gacWord2013 =
            @"Microsoft.Office.Interop.Word\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";

        #endregion

        #region PIA's Assemblies

        /// <summary>
        /// GetAssemblyString reads this array by fixed index. Indexes 0 to 4 are the 2007 core,
        /// Word, Excel, PowerPoint and Access names; 5 to 10 are the 2010 names with Outlook at 10;
        /// 11 to 16 are the 2013 names with Outlook at 16; and 17 is the 2007 Outlook name.
        /// Inserting or reordering entries therefore changes which assembly each app is checked
        /// against.
        /// </summary>
        private static readonly string[] PiasAssemblies =
        {
            "office, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Word, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Excel, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.PowerPoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Access, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "office, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Word, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Excel, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.PowerPoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Access, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Outlook, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "office, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Word, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Excel, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.PowerPoint, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Access, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Outlook, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
            "Microsoft.Office.Interop.Outlook, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c"
        };

        #endregion Pias

        /// <summary>
        /// Has the same signature as CheckOfficePIA; CheckInstalledPIA makes every check through an
        /// instance of it.
        /// </summary>
        private delegate bool ExistsAppDelegate(string ver, string path, string assemblyString);
        /// <summary>
        /// Read once when the type is initialised. If the variable is unset this is null, and
        /// string concatenation treats it as empty, so the built paths start at \assembly\ on the
        /// current drive.
        /// </summary>
        private static readonly string winDir = Environment.GetEnvironmentVariable("windir");

        /// <summary>
        /// These per-app properties are written only by SetPaths; being static, they hold the last
        /// version applied, for every caller in the process.
        /// </summary>
        private static string AccessGac { get; set; }

        private static string AdoDbGac { get; set; }

        private static string DaoGac { get; set; }

        private static string ExcelGac { get; set; }

        private static string OffCoreGac { get; set; }

        private static string OutlookGac { get; set; }

        private static string PowerPointGac { get; set; }

        private static string Version { get; set; }

        private static string WordGac { get; set; }

        /// <summary>
        /// Returns true only when both the cache file and the loadable assembly are found for the
        /// app and version. Any version other than "2010" or "2007" selects the 2013 file but is
        /// still passed on unchanged. CheckOfficePIA then has no root for it, so for example Word
        /// with "2016" gets an empty assembly name and a null path, and the result is false.
        /// </summary>
        public static bool CheckInstalledPIA(EOfficeApp app, string version = "2013")
        {
            string assemblyString = string.Empty;
            var existsAppDelegate = new ExistsAppDelegate(CheckOfficePIA);

            assemblyString = GetAssemblyString(app,version);

            switch (app)
            {
                case EOfficeApp.Core:
                    return version == "2010" ? existsAppDelegate(version, gacOffCore2010,assemblyString) : version == "2007" ? existsAppDelegate(version, gacOffCore2007, assemblyString) : existsAppDelegate(version, gacOffCore2013, assemblyString);
                case EOfficeApp.Word:
                    return version == "2010" ? existsAppDelegate(version, gacWord2010, assemblyString) : version == "2007" ? existsAppDelegate(version, gacWord2007, assemblyString) : existsAppDelegate(version, gacWord2013, assemblyString);
                case EOfficeApp.Excel:
                    return version == "2010" ? existsAppDelegate(version, gacExcel2010, assemblyString) : version == "2007" ? existsAppDelegate(version, gacExcel2007, assemblyString) : existsAppDelegate(version, gacExcel2013, assemblyString);
                case EOfficeApp.Power:
                    return version == "2010" ? existsAppDelegate(version, gacPower2010, assemblyString) : version == "2007" ? existsAppDelegate(version, gacPower2007, assemblyString) : existsAppDelegate(version, gacPower2013, assemblyString);
                case EOfficeApp.Access:
                    return version == "2010" ? existsAppDelegate(version, gacAccess2010, assemblyString) : version == "2007" ? existsAppDelegate(version, gacAccess2007, assemblyString) : existsAppDelegate(version, gacAccess2013, assemblyString);
                case EOfficeApp.Outlook:
                    return version == "2010" ? existsAppDelegate(version, gacOutlook2010, assemblyString) : version == "2007" ? existsAppDelegate(version, gacOutlook2007, assemblyString) : existsAppDelegate(version, gacOutlook2013, assemblyString);
                // ADODB and DAO have no separate 2007 branch. For "2007" they take the 2013
                // constant, which holds the same path, while ver stays "2007", so the file is
                // looked up under %windir%\assembly\GAC\ADODB\... rather than GAC_MSIL.
                case EOfficeApp.AdoDb:
                    return version == "2010" ? existsAppDelegate(version, gacAdodb2010, assemblyString) : existsAppDelegate(version, gacAdodb2013, assemblyString);
                case EOfficeApp.Dao:
                    return version == "2010" ? existsAppDelegate(version, gacDao2010, assemblyString) : existsAppDelegate(version, gacDao2013, assemblyString);
            }
            // Reached for any app value not handled by the cases above.
            return false;
        }

        /// <summary>
        /// Checks only that the cache file exists, without loading the assembly. A version other
        /// than the three handled leaves path null, and File.Exists then returns false rather than
        /// throwing.
        /// </summary>
        private static bool CheckApplication(string ver, string gacFile)
        {
            string path = null;
            switch (ver)
            {
                case "2007":
                    path = winDir + gacPath07 + gacFile;
                    break;
                case "2010":
                    path = winDir + gacPath10 + gacFile;
                    break;
                case "2013":
                    path = winDir + gacPath13 + gacFile;
                    break;
            }
            return File.Exists(path);
        }

        /// <summary>
        /// Both results are computed before they are combined, so the load is attempted even when
        /// the cache file is missing.
        /// </summary>
        private static bool CheckOfficePIA(string ver, string gacFile, string assemblyString)
        {
            string path = null;
            switch (ver)
            {
                case "2007":
                    path = winDir + gacPath07 + gacFile;
                    break;
                case "2010":
                    path = winDir + gacPath10 + gacFile;
                    break;
                case "2013":
                    path = winDir + gacPath13 + gacFile;
                    break;
            }
            bool gac = File.Exists(path);
            bool pia = CheckPIALoad(assemblyString);
            return gac && pia;
        }

        /// <summary>
        /// Any exception from Assembly.Load becomes false, including a missing assembly, a
        /// malformed display name, or the empty string GetAssemblyString returns for an unknown
        /// version. A successful load leaves the assembly loaded in the current application domain.
        /// </summary>
        private static bool CheckPIALoad(string assemblyString)
        {
            try
            {
                Assembly.Load(assemblyString);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the full display name used by CheckPIALoad. ADODB and DAO get a fixed name
        /// whatever the version; other apps get a PiasAssemblies entry chosen by version, then app.
        /// An unrecognised version, or an app not listed under it, returns the empty string.
        /// </summary>
        private static string GetAssemblyString(EOfficeApp app, string version = "2013")
        {
            var r = string.Empty;
            // ADODB and DAO keep one version for every Office release (see their GAC paths above).
            if (app == EOfficeApp.AdoDb) return "ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
            if (app == EOfficeApp.Dao) return "dao, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";
            switch (version)
            {
                case "2007":
                    switch (app)
                    {
                        case EOfficeApp.Core:
                            r = PiasAssemblies[0];
                            break;
                        case EOfficeApp.Word:
                            r = PiasAssemblies[1];
                            break;
                        case EOfficeApp.Excel:
                            r = PiasAssemblies[2];
                            break;
                        case EOfficeApp.Power:
                            r = PiasAssemblies[3];
                            break;
                        case EOfficeApp.Access:
                            r = PiasAssemblies[4];
                            break;
                        case EOfficeApp.Outlook:
                            r = PiasAssemblies[17];
                            break;
                    }

                    break;
                case "2010":
                    switch (app)
                    {
                        case EOfficeApp.Core:
                            r = PiasAssemblies[5];
                            break;
                        case EOfficeApp.Word:
                            r = PiasAssemblies[6];
                            break;
                        case EOfficeApp.Excel:
                            r = PiasAssemblies[7];
                            break;
                        case EOfficeApp.Power:
                            r = PiasAssemblies[8];
                            break;
                        case EOfficeApp.Access:
                            r = PiasAssemblies[9];
                            break;
                        case EOfficeApp.Outlook:
                            r = PiasAssemblies[10];
                            break;
                    }

                    break;
                case "2013":
                    switch (app)
                    {
                        case EOfficeApp.Core:
                            r = PiasAssemblies[11];
                            break;
                        case EOfficeApp.Word:
                            r = PiasAssemblies[12];
                            break;
                        case EOfficeApp.Excel:
                            r = PiasAssemblies[13];
                            break;
                        case EOfficeApp.Power:
                            r = PiasAssemblies[14];
                            break;
                        case EOfficeApp.Access:
                            r = PiasAssemblies[15];
                            break;
                        case EOfficeApp.Outlook:
                            r = PiasAssemblies[16];
                            break;
                    }

                    break;
            }
            return r;
        }

        /// <summary>
        /// Trims and stores the version, then points every per-app property at that release's
        /// relative cache file. A null version throws on Trim. Any other unmatched version still
        /// replaces Version, but the per-app properties keep their previous values, which are null
        /// if no earlier call matched.
        /// </summary>
        public static void SetPaths(string version)
        {
            Version = version.Trim();

            switch (Version)
            {
                case "2007":
                    OffCoreGac = gacOffCore2007;
                    WordGac = gacWord2007;
                    ExcelGac = gacExcel2007;
                    PowerPointGac = gacPower2007;
                    AccessGac = gacAccess2007;
                    OutlookGac = gacOutlook2007;
                    DaoGac = gacDao2007;
                    AdoDbGac = gacAdodb2007;
                    break;

                case "2010":
                    OffCoreGac = gacOffCore2010;
                    WordGac = gacWord2010;
                    ExcelGac = gacExcel2010;
                    PowerPointGac = gacPower2010;
                    AccessGac = gacAccess2010;
                    OutlookGac = gacOutlook2010;
                    DaoGac = gacDao2010;
                    AdoDbGac = gacAdodb2010;
                    break;

                case "2013":
                    OffCoreGac = gacOffCore2013;
                    WordGac = gacWord2013;
                    ExcelGac = gacExcel2013;
                    PowerPointGac = gacPower2013;
                    AccessGac = gacAccess2013;
                    OutlookGac = gacOutlook2013;
                    DaoGac = gacDao2013;
                    AdoDbGac = gacAdodb2013;
                    break;
            }
        }
    }
}
