/*
 * Checks MsOfficeHelper's mapping of product names to EOfficeApp values, the interop field and
 * namespace names for each application, the PIA references added to CompilerParameters, and the
 * PIA and folder checks. The PIA checks read files under %windir%, which the ClientEnvironment
 * fixture points at a temporary folder. PutInGac creates the file there, and an AssemblyResolve
 * handler answers load requests for that one assembly name with an empty dynamic assembly, so both
 * the file check and the load succeed. Each handler is removed in a finally block, so later loads
 * in the process behave as usual.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Models.Enum;
using Xunit;

namespace RALBETO.Tests.Common
{
    [Collection(ClientEnvironmentCollection.Name)]
    public class MsOfficeHelperTests
    {
        /// <summary>
        /// The path below the GAC folder that PutInGac uses to make Word 2013's PIA appear
        /// installed.
        /// </summary>
        private const string WordPia15 = @"Microsoft.Office.Interop.Word\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";

        /// <summary>
        /// DetermineEapp matches exact names only. "Visio" is not one of them, and the test expects
        /// Word as the fallback.
        /// </summary>
        [Theory]
        [InlineData("Word", EOfficeApp.Word)]
        [InlineData("WordExpert", EOfficeApp.WordExpert)]
        [InlineData("ExcelExpert", EOfficeApp.ExcelExpert)]
        [InlineData("PowerPoint", EOfficeApp.PowerPoint)]
        [InlineData("Outlook", EOfficeApp.Outlook)]
        [InlineData("Visio", EOfficeApp.Word)]
        public void DetermineEapp_MapsTheExactProductName(string product, EOfficeApp expected)
        {
            Assert.Equal(expected, MsOfficeHelper.Instance.DetermineEapp(product));
        }

        /// <summary>
        /// GetOfficeAppEnumValue finds the application inside a longer name, so extra words and
        /// surrounding spaces still match. The Expert forms win over the plain names they contain,
        /// and an unknown product gives None.
        /// </summary>
        [Theory]
        [InlineData("Microsoft Office Word 2013", EOfficeApp.Word)]
        [InlineData(" Word Expert ", EOfficeApp.WordExpert)]
        [InlineData("Microsoft Excel Expert 2010", EOfficeApp.ExcelExpert)]
        [InlineData("Excel", EOfficeApp.Excel)]
        [InlineData("Microsoft Office PowerPoint", EOfficeApp.PowerPoint)]
        [InlineData("Access 2013", EOfficeApp.Access)]
        [InlineData("Outlook", EOfficeApp.Outlook)]
        [InlineData("Photoshop", EOfficeApp.None)]
        public void GetOfficeAppEnumValue_FindsTheApplicationInTheProductName(string product, EOfficeApp expected)
        {
            Assert.Equal(expected, MsOfficeHelper.GetOfficeAppEnumValue(product));
        }

        /// <summary>
        /// Variants of one application (Expert, Bk, Pr, Msg) share its interop names, and None
        /// falls back to Word.
        /// </summary>
        [Theory]
        [InlineData(EOfficeApp.Word, "Word")]
        [InlineData(EOfficeApp.WordExpert, "Word")]
        [InlineData(EOfficeApp.ExcelBk, "Excel")]
        [InlineData(EOfficeApp.ExcelExpert, "Excel")]
        [InlineData(EOfficeApp.PowerPointPr, "PowerPoint")]
        [InlineData(EOfficeApp.Access, "Access")]
        [InlineData(EOfficeApp.OutlookMsg, "Outlook")]
        [InlineData(EOfficeApp.None, "Word")]
        public void DetermineOfficeAppDynamicFieldAndNamespace_GivesEachApplicationItsOwnField(EOfficeApp app, string name)
        {
            // The three results come back as out parameters: the field name, the namespace and the
            // full type name.
            MsOfficeHelper.Instance.DetermineOfficeAppDynamicFieldAndNamespace(app, out var field, out var ns, out var fieldType);

            Assert.Equal(name + ".Application", field);
            Assert.Equal("Microsoft.Office.Interop." + name, ns);
            Assert.Equal("Microsoft.Office.Interop." + name + ".Application", fieldType);
        }

        [Fact]
        public void AddOfficeAssemblies_ReferencesTheGacPiasOfTheYear()
        {
            var windir = Environment.GetEnvironmentVariable("windir");
            var access2010 = new CompilerParameters();
            var excel2013 = new CompilerParameters();

            MsOfficeHelper.Instance.AddOfficeAssemblies(ref access2010, EOfficeApp.Access, 2010);
            MsOfficeHelper.Instance.AddOfficeAssemblies(ref excel2013, EOfficeApp.Excel, 2013);

            // The comparison is ordered. Access gets Office.dll, then its own PIA, then the Access
            // Dao PIA, all under GAC_MSIL.
            Assert.Equal(new[]
            {
                windir + @"\assembly\GAC_MSIL\Office\14.0.0.0__71e9bce111e9429c\Office.dll",
                windir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll",
                windir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access.Dao\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.Dao.dll"
            }, access2010.ReferencedAssemblies.Cast<string>());
            Assert.Equal(new[]
            {
                windir + @"\assembly\GAC_MSIL\Office\15.0.0.0__71e9bce111e9429c\Office.dll",
                windir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll"
            }, excel2013.ReferencedAssemblies.Cast<string>());
        }

        [Fact]
        public void VerifyTest_ChecksThePiaThenTheSampleDocumentsFolder()
        {
            // The GUID suffix ensures the sample documents folder does not exist yet.
            var docsFolder = "WordLetters" + Guid.NewGuid().ToString("N");

            // Nothing is installed under the temporary windir yet, so the check fails on the PIA.
            Assert.False(MsOfficeHelper.Instance.VerifyTest(ETestRunType.Live, "Microsoft Word", 2013, docsFolder, out var error, "en-US"));
            Assert.Equal(EioErrorType.PIA, error);

            // The PIA file in the GAC folder under %windir%, and the assembly the loader finds there
            // (a resolver standing in for the GAC hands out an assembly of that name).
            PutInGac(WordPia15);
            // The handler runs only after normal probing fails. It answers just the Word interop
            // name and returns null for everything else, so other failed loads stay failures.
            ResolveEventHandler gac = (sender, args) => new AssemblyName(args.Name).Name == "Microsoft.Office.Interop.Word"
                ? AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(args.Name), AssemblyBuilderAccess.Run)
                : null;
            AppDomain.CurrentDomain.AssemblyResolve += gac;
            try
            {
                // With the PIA present but the folder still missing, the error becomes FOLDER,
                // which shows that the PIA is checked first.
                Assert.False(MsOfficeHelper.Instance.VerifyTest(ETestRunType.Live, "Microsoft Word", 2013, docsFolder, out error, "en-US"));
                Assert.Equal(EioErrorType.FOLDER, error);

                // The folder goes under the sample documents path built for the "en-US" language,
                // the same language VerifyTest receives.
                var folder = Path.Combine(ClientPaths.Instance.GetSampleDocsLanguagePathBuild("en-US"), docsFolder);
                Directory.CreateDirectory(folder);
                try
                {
                    // With both the PIA and the folder present, the check succeeds and reports
                    // NONE.
                    Assert.True(MsOfficeHelper.Instance.VerifyTest(ETestRunType.Live, "Microsoft Word", 2013, docsFolder, out error, "en-US"));
                    Assert.Equal(EioErrorType.NONE, error);
                }
                finally
                {
                    Directory.Delete(folder);
                }
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= gac;
            }
        }

        /// <summary>
        /// Each row gives the application, the year as a string, the GAC subfolder and the relative
        /// path. The Word and Outlook 2007 rows use GAC, and the Dao row uses GAC_MSIL with its own
        /// version.
        /// </summary>
        [Theory]
        [InlineData(EOfficeApp.Word, "2007", "GAC", @"Microsoft.Office.Interop.Word\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll")]
        [InlineData(EOfficeApp.Outlook, "2007", "GAC", @"Microsoft.Office.Interop.Outlook\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll")]
        [InlineData(EOfficeApp.Dao, "2010", "GAC_MSIL", @"dao\10.0.4504.0__31bf3856ad364e35\dao.dll")]
        public void CheckInstalledPIA_FindsThePiaOfTheYearInItsGacFolder(EOfficeApp app, string version, string gacFolder, string relative)
        {
            // The assembly name is the first path segment, for example "dao" for the Dao row.
            var name = relative.Substring(0, relative.IndexOf('\\'));
            PutInGac(relative, gacFolder);
            ResolveEventHandler gac = (sender, args) => new AssemblyName(args.Name).Name == name
                ? AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(args.Name), AssemblyBuilderAccess.Run)
                : null;
            AppDomain.CurrentDomain.AssemblyResolve += gac;
            try
            {
                Assert.True(CheckOfficeGAC.CheckInstalledPIA(app, version));
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= gac;
            }
        }

        /// <summary>
        /// Creates %windir%\assembly\&lt;gacFolder&gt;\&lt;relative&gt;. The code joins the path with
        /// backslashes: Mono maps them to folders only with MONO_IOMAP=all, and otherwise takes them
        /// as part of one file name, so the file is laid out both ways.
        /// </summary>
        private static void PutInGac(string relative, string gacFolder = "GAC_MSIL")
        {
            var windowsPath = Environment.GetEnvironmentVariable("windir") + @"\assembly\" + gacFolder + @"\" + relative;
            // The same path with the platform's separator, which becomes a real folder tree on
            // Unix. On Windows the two paths are equal.
            var treePath = windowsPath.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(treePath));
            File.WriteAllBytes(treePath, new byte[] { 0x4D, 0x5A });
            // On Windows the write above already made this file, so the check skips it. Under Mono
            // it creates a single file in the temporary root whose name holds the backslashes.
            if (!File.Exists(windowsPath)) File.WriteAllBytes(windowsPath, new byte[] { 0x4D, 0x5A });
        }
    }
}
