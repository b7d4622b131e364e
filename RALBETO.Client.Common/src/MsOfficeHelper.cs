/*
 * Supports Office-driven test runs by preparing CodeDom-compiled classes, checking the machine and
 * controlling Office processes. AddOfficeAppFieldToDynamicClass and AddOfficeAssemblies prepare a
 * generated class and its compiler parameters, using the interop namespace and type names from
 * DetermineOfficeAppDynamicFieldAndNamespace. Product text is turned into EOfficeApp by
 * GetOfficeAppEnumValue or DetermineEapp. VerifyTest uses that mapping and CheckPia to confirm the
 * interop assembly and the sample-document folder before a test. The KillProcess methods end
 * running Office processes by executable name, and two methods find the installed Office year, one
 * by starting the app through COM and one from the registry. The class keeps no state, and one
 * lazily built instance is shared through Instance.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Common.StringExts;
using RALBETO.Client.Models.Enum;
using System;
using System.CodeDom;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace RALBETO.Client.Common
{
    /// <summary>
    /// Holds no fields besides the static Singleton, so every method's result depends only on its
    /// arguments and on the machine (registry, GAC folders, running processes).
    /// </summary>
    public class MsOfficeHelper
    {
        /// <summary>
        /// Declared without a modifier, so it is private and the Lazy factory at the bottom of the
        /// class is the only place an instance is created.
        /// </summary>
        MsOfficeHelper()
        {

        }

        public static MsOfficeHelper Instance
        {
            get
            {
                // Lazy<T> built with only a factory uses thread-safe execution-and-publication
                // mode, so the first caller creates the instance and every later caller, on any
                // thread, gets that same object.
                return Singleton.Value;
            }

        }

        /// <summary>
        /// Appends to aClass a public read/write property MyOfficeApp backed by a private field
        /// _myOfficeApp, both typed by the name in oapptype. The name is only text for CodeDom, for
        /// example "Microsoft.Office.Interop.Excel.Application" as built by
        /// DetermineOfficeAppDynamicFieldAndNamespace, and it resolves only if the matching interop
        /// assembly is referenced when the generated code is compiled.
        /// </summary>
        public void AddOfficeAppFieldToDynamicClass(string oapptype, ref CodeTypeDeclaration aClass)
        {

            CodeMemberProperty appProperty = new CodeMemberProperty();
            appProperty.Name = "MyOfficeApp";
            appProperty.Attributes = MemberAttributes.Public;
            // CodeTypeReference takes the type name as a string, so a misspelled or unreferenced
            // type is caught only when the generated source is compiled, not here.
            appProperty.Type = new CodeTypeReference(oapptype);
            appProperty.HasGet = true;
            appProperty.HasSet = true;
            // The getter is generated as "return this._myOfficeApp;". The field name is a bare
            // string, so it must match the name given to the CodeMemberField below, or compiling
            // the generated class fails.
            appProperty.GetStatements.Add(
                 new CodeMethodReturnStatement(
                new CodeFieldReferenceExpression(
                    new CodeThisReferenceExpression(), "_myOfficeApp")));

            // The setter is generated as "this._myOfficeApp = value;", where
            // CodePropertySetValueReferenceExpression stands for the setter's implicit value
            // parameter.
            appProperty.SetStatements.Add(
                new CodeAssignStatement(
                    new CodeFieldReferenceExpression(
                        new CodeThisReferenceExpression(), "_myOfficeApp"),
                new CodePropertySetValueReferenceExpression()));
            // Adding the property before its field is fine, because C# lets a member use a field
            // declared later in the same class.
            aClass.Members.Add(appProperty);
            // Declare the backing field.
            CodeMemberField appField = new CodeMemberField(
                oapptype, "_myOfficeApp");
            // Private, so outside the generated class the application object is reached only
            // through MyOfficeApp.
            appField.Attributes = MemberAttributes.Private;
            aClass.Members.Add(appField);

        }


        /// <summary>
        /// Adds to comparams the shared Office.dll and the interop assemblies for officeApp, as
        /// absolute paths under the Windows folder's assembly directory. version is a year: only
        /// 2007, 2010 and 2013 have branches, and any other value adds nothing and raises no error.
        /// Nothing checks that the files exist, so a missing assembly only shows up when the
        /// generated code is compiled.
        /// </summary>
        public void AddOfficeAssemblies(ref System.CodeDom.Compiler.CompilerParameters comparams, EOfficeApp officeApp, int version)
        {

            // If the variable is unset, GetEnvironmentVariable returns null, and string
            // concatenation treats null as empty, so the paths below would start at "\assembly".
            var winDir = System.Environment.GetEnvironmentVariable("windir");

            switch (version)
            {
                //Referencing the Office 2007 assemblies, v12
                case 2007:
                    {
                        // The 2007 paths point into the GAC folder, while the 2010 and 2013
                        // branches below use GAC_MSIL. Office.dll is added whatever officeApp is,
                        // so EOfficeApp.None or any app without a case still gets this one
                        // reference.
                        comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\Office\12.0.0.0__71e9bce111e9429c\Office.dll");
                        switch (officeApp)
                        {

                            // The Expert variants reference exactly the same interop assembly as
                            // their base application. Only the enum value differs between them,
                            // not the Office program driven.
                            case EOfficeApp.WordExpert:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\Microsoft.Office.Interop.Word\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                                    break;
                                }
                            case EOfficeApp.Word:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\Microsoft.Office.Interop.Word\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                                    break;
                                }

                            case EOfficeApp.ExcelExpert:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\Microsoft.Office.Interop.Excel\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                                    break;
                                }
                            case EOfficeApp.Excel:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\Microsoft.Office.Interop.Excel\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                                    break;
                                }
                            case EOfficeApp.PowerPoint:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\Microsoft.Office.Interop.PowerPoint\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll");
                                    break;
                                }
                            case EOfficeApp.Access:
                                {
                                    // For 2007, Access needs three references: its own interop
                                    // plus the ADODB and dao assemblies from their own GAC
                                    // folders.
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\Microsoft.Office.Interop.Access\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll");
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\ADODB\7.0.3300.0__b03f5f7f11d50a3a\ADODB.dll");
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\dao\10.0.4504.0__31bf3856ad364e35\dao.dll");
                                    break;
                                }
                            case EOfficeApp.Outlook:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC\Microsoft.Office.Interop.Outlook\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll");
                                    break;
                                }

                        }
                        // Leaves the year switch. Each inner case's break only leaves the inner
                        // switch on officeApp.
                        break;
                    }

                //Referencing the Office 2010 assemblies, v14
                case 2010:
                    {
                        comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Office\14.0.0.0__71e9bce111e9429c\Office.dll");
                        switch (officeApp)
                        {

                            case EOfficeApp.WordExpert:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                                    break;
                                }
                            case EOfficeApp.Word:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                                    break;
                                }

                            case EOfficeApp.ExcelExpert:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                                    break;
                                }
                            case EOfficeApp.Excel:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                                    break;
                                }
                            case EOfficeApp.PowerPoint:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.PowerPoint\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll");
                                    break;
                                }
                            case EOfficeApp.Access:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll");
                                    // From 2010 on, Access pairs its interop with the
                                    // Microsoft.Office.Interop.Access.Dao assembly at the same
                                    // version folder, instead of the separate ADODB and dao
                                    // assemblies used for 2007.
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access.Dao\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.Dao.dll");
                                    break;
                                }
                            case EOfficeApp.Outlook:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Outlook\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll");
                                    break;
                                }

                        }
                        break;
                    }
                case 2013:
                    {
                        //Referencing the Office 2013 assemblies, v15
                        comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Office\15.0.0.0__71e9bce111e9429c\Office.dll");
                        switch (officeApp)
                        {
                            case EOfficeApp.WordExpert:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                                    break;
                                }
                            case EOfficeApp.Word:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                                    break;
                                }

                            case EOfficeApp.ExcelExpert:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                                    break;
                                }
                            case EOfficeApp.Excel:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                                    break;
                                }
                            case EOfficeApp.PowerPoint:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.PowerPoint\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll");
                                    break;
                                }
                            case EOfficeApp.Access:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll");
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access.Dao\15.0.0.0__71e9bce111e9429c\Microsoft.Office.interop.access.dao.dll");
                                    break;
                                }
                            case EOfficeApp.Outlook:
                                {
                                    comparams.ReferencedAssemblies.Add(winDir + @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Outlook\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll");
                                    break;
                                }


                        }
                        break;
                    }

            }

        }

        /// <summary>
        /// Maps a product name to EOfficeApp by exact, case-sensitive match. Anything else,
        /// including "word", "" or null, falls to default and yields Word, never None. For lenient,
        /// substring-based matching that can return None, see GetOfficeAppEnumValue.
        /// </summary>
        public EOfficeApp DetermineEapp(string officeapp)
        {
            switch (officeapp)
            {
                case "Word":
                    {
                        return EOfficeApp.Word;
                    }
                case "WordExpert":
                    {
                        return EOfficeApp.WordExpert;
                    }
                case "ExcelExpert":
                    {
                        return EOfficeApp.ExcelExpert;
                    }
                case "Excel":
                    {
                        return EOfficeApp.Excel;
                    }
                case "PowerPoint":
                    {
                        return EOfficeApp.PowerPoint;
                    }
                case "Access":
                    {
                        return EOfficeApp.Access;
                    }
                case "Outlook":
                    {
                        return EOfficeApp.Outlook;
                    }
                default:
                    {
                        return EOfficeApp.Word;
                    }


            }
        }


        /// <summary>
        /// Gives three names for officeApp. For Excel these are officeAppNamespace
        /// "Microsoft.Office.Interop.Excel", officeAppfield "Excel.Application" (the short form,
        /// which needs a namespace alias) and fullyQualifiedFieldType
        /// "Microsoft.Office.Interop.Excel.Application". Expert variants share their base app's
        /// names, and None or any unlisted value gets Word's.
        /// </summary>
        public void DetermineOfficeAppDynamicFieldAndNamespace(EOfficeApp officeApp, out string officeAppfield, out string officeAppNamespace, out string fullyQualifiedFieldType)
        {
            switch (officeApp)
            {
                // Every branch, including default, must assign both namespace and field, because
                // the out parameters must be set before use at the end of the method.
                case EOfficeApp.WordExpert:
                    {
                        officeAppNamespace = "Microsoft.Office.Interop.Word";
                        officeAppfield = "Word.Application";
                        break;
                    }
                case EOfficeApp.Word:
                    {
                        officeAppNamespace = "Microsoft.Office.Interop.Word";
                        officeAppfield = "Word.Application";
                        break;
                    }

                case EOfficeApp.ExcelExpert:
                    {
                        officeAppNamespace = "Microsoft.Office.Interop.Excel";
                        officeAppfield = "Excel.Application";
                        break;
                    }
                case EOfficeApp.Excel:
                    {
                        officeAppNamespace = "Microsoft.Office.Interop.Excel";
                        officeAppfield = "Excel.Application";
                        break;
                    }
                case EOfficeApp.PowerPoint:
                    {
                        officeAppNamespace = "Microsoft.Office.Interop.PowerPoint";
                        officeAppfield = "PowerPoint.Application";
                        break;
                    }
                case EOfficeApp.Access:
                    {
                        officeAppNamespace = "Microsoft.Office.Interop.Access";
                        officeAppfield = "Access.Application";
                        break;
                    }
                case EOfficeApp.Outlook:
                    {
                        officeAppNamespace = "Microsoft.Office.Interop.Outlook";
                        officeAppfield = "Outlook.Application";
                        break;
                    }

                default:
                    {
                        officeAppNamespace = "Microsoft.Office.Interop.Word";
                        officeAppfield = "Word.Application";
                        break;
                    }

            }

            // Built from the namespace, not from officeAppfield. For PowerPoint this gives
            // "Microsoft.Office.Interop.PowerPoint" + ".Application" =
            // "Microsoft.Office.Interop.PowerPoint.Application".
            fullyQualifiedFieldType = $"{officeAppNamespace}.Application";
        }

        /// <summary>
        /// Converts the product text to EOfficeApp and checks the interop assembly for it. A
        /// product naming no known app maps to None, which CheckPia answers with false.
        /// </summary>
        public bool VerifyOfficeVersion(string product, long version)
        {

            return CheckPia(version, GetOfficeAppEnumValue(product));
        }

        /// <summary>
        /// Checks that a test can run here: the Office PIA of the product's application and
        /// version is installed (not needed by simulation tests, which run without Office), else
        /// PIA; and the test's folder of the sample-document archive for the language exists,
        /// else FOLDER.
        /// </summary>
        public bool VerifyTest(ETestRunType runType, string productName, long version, string docsFolder, out EioErrorType error, string language)
        {
            // Simulation runs skip the interop check. For all other run types, failing it ends the
            // method with PIA before the folder is looked at, so a test lacking both reports only
            // PIA.
            if (runType != ETestRunType.Simulation && !VerifyOfficeVersion(productName, version))
            {
                error = EioErrorType.PIA;
                return false;
            }

            // Project tests download their documents after this check (TestSelection), so only
            // the other tests need their folder now.
            if (runType != ETestRunType.Project && runType != ETestRunType.Project2 &&
                (docsFolder.IsBlank() || !Directory.Exists(Path.Combine(ClientPaths.Instance.GetSampleDocsLanguagePathBuild(language), docsFolder))))
            {
                // Reached when docsFolder is blank or when the language's sample-docs path joined
                // with docsFolder is not an existing directory.
                error = EioErrorType.FOLDER;
                return false;
            }

            // error is an out parameter, so each return path assigns it, and NONE pairs with the
            // true result.
            error = EioErrorType.NONE;
            return true;
        }

        /// <summary>
        /// Normalizes by trimming, removing spaces and upper-casing, then tests substrings in a
        /// fixed order, returning None if none match. A null product throws at Trim.
        /// </summary>
        public static EOfficeApp GetOfficeAppEnumValue(string product)
        {

            // For example "Excel Expert 2010" becomes "EXCELEXPERT2010" and "Power Point" becomes
            // "POWERPOINT", so spaced and unspaced spellings match alike.
            var localproduct = product.Trim().Replace(" ", "").ToUpper();

            if (localproduct.Contains("OUTLOOK"))
            {
                return EOfficeApp.Outlook;
            }


            // Must stay before the plain EXCEL test: "EXCELEXPERT" contains "EXCEL", so checked
            // later it would never be reached and Excel Expert products would map to Excel.
            // WORDEXPERT before WORD below follows the same rule.
            if (localproduct.Contains("EXCELEXPERT"))
            {
                return EOfficeApp.ExcelExpert;
            }


            if (localproduct.Contains("EXCEL"))
            {
                return EOfficeApp.Excel;
            }


            if (localproduct.Contains("WORDEXPERT"))
            {
                return EOfficeApp.WordExpert;
            }


            if (localproduct.Contains("WORD"))
            {
                return EOfficeApp.Word;
            }


            // Checks run in order, so a text naming two apps resolves to the earlier one. "WORD
            // ACCESS" gives Word, because WORD is tested first.
            if (localproduct.Contains("ACCESS"))
            {
                return EOfficeApp.Access;
            }


            if (localproduct.Contains("POWERPOINT"))
            {
                return EOfficeApp.PowerPoint;
            }

            return EOfficeApp.None;

        }

        /// <summary>
        /// Kills every process whose name equals the given one, ignoring case. The search and kills
        /// run on a thread-pool task that is not awaited, so the method returns before the
        /// processes are gone. Callers that must wait should use KillProcessAsync.
        /// </summary>
        public void KillProcess(string process)
        {
            try
            {
                if (process.IsBlank()) return;
                Task.Run(() =>
                {
                    // ProcessName has no ".exe" suffix, so callers pass names such as "WINWORD".
                    // Comparing both sides lower-cased makes "winword" and "WINWORD" match.
                    foreach (var p in Process.GetProcesses().Where(p => p.ProcessName.ToLower() == process.ToLower()))
                    {
                        p.Kill();
                    }
                });
            }
            catch
            {


            }
        }

        /// <summary>
        /// Synchronous variant: the enum goes through GetCurrentAppProcessName, and the Expert
        /// variants and None give an empty name, which returns at once without killing anything.
        /// Any exception from listing or killing leaves the loop and is discarded.
        /// </summary>
        public void KillProcess(EOfficeApp officeApp)
        {
            var process = GetCurrentAppProcessName(officeApp);
            if (process.IsBlank()) return;
            try
            {
                foreach (var p in Process.GetProcesses().Where(p => p.ProcessName.ToLower() == process.ToLower()))
                {
                    p.Kill();
                }
            }
            catch
            {


            }
        }


        /// <summary>
        /// Same search and kill as the synchronous overload, but on a thread-pool task the caller
        /// can await. Awaiting brings any exception from the task back here, where the catch
        /// discards it, so the returned task finishes without an error.
        /// </summary>
        public async Task KillProcessAsync(EOfficeApp officeApp)
        {
            var process = GetCurrentAppProcessName(officeApp);
            if (process.IsBlank()) return;
            try
            {


                await Task.Run(() =>
                {
                    foreach (var p in Process.GetProcesses().Where(p => p.ProcessName.ToLower() == process.ToLower()))
                    {

                        p.Kill();
                    }
                });
            }
            catch
            {


            }
        }


        /// <summary>
        /// Returns Office executable names without extension, matching Process.ProcessName. Only
        /// the five base apps have names, and every other value, including WordExpert, ExcelExpert
        /// and None, yields an empty string.
        /// </summary>
        public string GetCurrentAppProcessName(EOfficeApp app)
        {

            switch (app)
            {
                case EOfficeApp.Word:
                    {
                        return "WINWORD";
                    }
                case EOfficeApp.Excel:
                    {
                        return "EXCEL";
                    }
                case EOfficeApp.PowerPoint:
                    {
                        return "POWERPNT";
                    }
                case EOfficeApp.Access:
                    {
                        return "MSACCESS";
                    }
                case EOfficeApp.Outlook:
                    {
                        return "OUTLOOK";
                    }
                default:
                    {

                        return string.Empty;
                    }
            }

        }



        /// <summary>
        /// Delegates to CheckOfficeGAC.CheckInstalledPIA with the base app and the version as
        /// decimal text, so 2010 is passed as "2010". The Expert variants are checked as their base
        /// app, and None or any unlisted value returns false without a lookup.
        /// </summary>
        public bool CheckPia(long version, EOfficeApp app)
        {



            switch (app)
            {
                case EOfficeApp.Word:
                    {
                        return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Word, version.ToString());
                    }
                case EOfficeApp.WordExpert:
                    {
                        return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Word, version.ToString());
                    }
                case EOfficeApp.Excel:
                    {
                        return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Excel, version.ToString());
                    }
                case EOfficeApp.ExcelExpert:
                    {
                        return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Excel, version.ToString());
                    }
                case EOfficeApp.PowerPoint:
                    {
                        return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.PowerPoint, version.ToString());
                    }
                case EOfficeApp.Access:
                    {
                        return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Access, version.ToString());
                    }
                case EOfficeApp.Outlook:
                    {
                        return CheckOfficeGAC.CheckInstalledPIA(EOfficeApp.Outlook, version.ToString());
                    }
                default:
                    {
                        return false;
                    }
            }


        }


        /// <summary>
        /// Chooses the app from productName by substring, starts it through COM, and turns its
        /// Version text into a release year such as "2010". Returns an empty string when the app
        /// cannot be started, reports no version, or reports an unlisted one. A null productName
        /// throws at ToUpper, outside the try block.
        /// </summary>
        public string DetermineOfficeVersionByReflection(string productName = "")
        {

            string officeAppFullName = "";

            // These tests are independent ifs, so the last match wins: "Word and Excel" ends as
            // Excel, and any text containing "ACCESS" ends as Access. "POWER" alone is enough to
            // pick PowerPoint.
            if (productName.ToUpper().Contains("WORD"))
            {
                officeAppFullName = "Word";
            }

            if (productName.ToUpper().Contains("EXCEL"))
            {
                officeAppFullName = "Excel";
            }

            if (productName.ToUpper().Contains("OUTLOOK"))
            {
                officeAppFullName = "Outlook";
            }

            if (productName.ToUpper().Contains("POWER"))
            {
                officeAppFullName = "PowerPoint";
            }

            if (productName.ToUpper().Contains("ACCESS"))
            {
                officeAppFullName = "Access";
            }



            string version = "";
            try
            {


                // This starts a real Office process through COM. If the ProgID is not registered
                // or COM fails, the exception is swallowed and version keeps whatever it had, usually
                // empty.
                dynamic officeApp = Activator.CreateInstance(Type.GetTypeFromProgID((officeAppFullName.IsBlank() ? "Word" : officeAppFullName) + ".Application"));
                if (officeApp.Version == null)
                {
                    return string.Empty;
                }
                // Version is bound at run time through the dynamic binder and compared as text,
                // for example "14.0". An unmapped value such as "16.0" leaves version empty, but the
                // app is still quit.
                var machineVersion = officeApp.Version; //14.0
                // The ifs are not chained, but at most one can match a given text. For example
                // "12.0" sets version to "2007", and a value like "12" without ".0" matches
                // nothing.
                if (machineVersion == "7.0")
                {
                    version = "95";
                }

                if (machineVersion == "8.0")
                {
                    version = "97";
                }

                if (machineVersion == "9.0")
                {
                    version = "2000";
                }

                if (machineVersion == "10.0")
                {
                    version = "2002";
                }
                if (machineVersion == "11.0")
                {
                    version = "2003";
                }

                if (machineVersion == "12.0")
                {
                    version = "2007";
                }

                if (machineVersion == "14.0")
                {
                    version = "2010";
                }


                if (machineVersion == "15.0")
                {
                    version = "2013";
                }

                // Quit closes the Office instance started above, and FinalReleaseComObject drops
                // the runtime callable wrapper's references so the COM object can be freed rather
                // than waiting for finalization.
                officeApp.Quit();
                Marshal.FinalReleaseComObject(officeApp);
                officeApp = null;

            }

            catch (Exception)
            {

            }
            return version;
        }


        /// <summary>
        /// Chooses the app from productName the same way as the reflection variant, with the last
        /// match winning and Word as the default, but reads the registry instead of starting
        /// Office. It returns a release year such as "2013", or an empty string when the CurVer key
        /// is missing or its number is not listed.
        /// </summary>
        public string DetermineOfficeVersionByRegistry(string productName = "")
        {

            string officeAppFullName = "";
            if (productName.ToUpper().Contains("WORD"))
            {
                officeAppFullName = "Word";
            }

            if (productName.ToUpper().Contains("EXCEL"))
            {
                officeAppFullName = "Excel";
            }

            if (productName.ToUpper().Contains("OUTLOOK"))
            {
                officeAppFullName = "Outlook";
            }

            if (productName.ToUpper().Contains("POWER"))
            {
                officeAppFullName = "PowerPoint";
            }

            if (productName.ToUpper().Contains("ACCESS"))
            {
                officeAppFullName = "Access";
            }

            string fullOfficeapp = (officeAppFullName.IsBlank() ? "Word" : officeAppFullName) + ".Application";

            // CurVer names the versioned ProgID of the current install. When the key is absent, curVerKey
            // is null and the method returns an empty string.
            RegistryKey curVerKey = Registry.ClassesRoot.OpenSubKey("\\" + fullOfficeapp + "\\CurVer", false);
            if (curVerKey != null)
            {
                // Reads the key's default (unnamed) value, which holds a versioned ProgID such as
                // "Excel.Application.14".
                string curVer = (string)curVerKey.GetValue("");
                // Keeps the text after the last dot, so "Excel.Application.14" becomes "14". If
                // there is no dot, LastIndexOf gives -1 and Substring(0) keeps the whole string.
                curVer = curVer.Substring(curVer.LastIndexOf(".",StringComparison.Ordinal) + 1);

                // Matching is on exact text, so "14" returns "2010". Unlisted numbers fall out of
                // the switch to the empty-string return below.
                switch (curVer)
                {
                    case "7":
                        return "95";

                    case "8":
                        return "97";

                    case "9":
                        return "2000";

                    case "10":
                        return "2002";

                    case "11":
                        return "2003";

                    case "12":
                        return "2007";

                    case "14":
                        return "2010";

                    case "15":
                        return "2013";
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// The factory runs once, on the first read of Instance, and is the only caller of the
        /// private constructor.
        /// </summary>
        private static readonly Lazy<MsOfficeHelper> Singleton = new Lazy<MsOfficeHelper>(() => {

            return new MsOfficeHelper();

        });
    }
}
