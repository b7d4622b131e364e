/*
 * Builds the Visual Basic source of a class named DynamicQuestion that drives one Office
 * application through COM interop, and can also set up an Outlook mail profile on the local
 * machine. Each constructor first maps the chosen EOfficeApp to an interop namespace and type
 * name. It then fills a CodeDOM namespace and class with a field and property for the application
 * object, a constructor, one or more script methods taking a ParamArray of Object, and generated
 * helpers for showing, minimizing, closing and saving. Most helper bodies are VB text built line
 * by line in a StringBuilder and added as snippets, so the C# compiler never checks them. GetCode
 * renders the namespace with the VB code provider, and the constructors keep the result in
 * CodeAssembly. PreparingOutlook is a separate path that rewrites a profile template, copies a
 * mail store, edits current-user registry keys and starts a helper program.
 */
using Microsoft.VisualBasic;
using RALBETO.Client.Models.Enum;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.CodeDom;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace RALBETO.VC.Engine.Dynamic.Code {

    /// <summary>
    /// Everything is built during construction. The CodeDOM namespace and class live in _aNamespace
    /// and _aClass, and each Create* helper appends one member to _aClass, so members appear in the
    /// output in the order the helpers are called.
    /// </summary>
    public class VToolAssembly {

        #region Constructores

        /// <summary>
        /// Builds a class whose single script method is ValidateQuestion, with the script text as
        /// its body. Application must be set before SetStatementApplication, because that method
        /// fills the namespace and type strings. CreateAssembly reads those strings for the
        /// imports, the field, the property and the constructor, and GetCode then renders what
        /// CreateAssembly built. ScriptTuples stays null on this path.
        /// </summary>
        public VToolAssembly(string script, EOfficeApp oApp, int version, List<string> templates, string culture, string templatesDirectoryName) {
            _validationcode = script;
            this.Application = oApp;
            this.Version = version;
            this.Resources = templates;
            this.Culture = culture;
            FolderTemplate = templatesDirectoryName;

            SetStatementApplication();
            CreateAssembly();
            CodeAssembly = GetCode();
        }

        /// <summary>
        /// Builds a class with one public method per CodeTuple, named by MethodName and using Code
        /// as its body. It also adds ExistsDirectory, ExistsFile and SaveAs helpers, which the
        /// single-script constructor does not add. The list is kept by reference, so later edits to
        /// it show through ScriptTuples but do not change the CodeAssembly already generated. Two
        /// tuples with the same MethodName produce two methods with the same name and signature in
        /// the output.
        /// </summary>
        public VToolAssembly(EOfficeApp app, int version, List<string> templatesCollection, string culture, string templatesDirectoryName, List<CodeTuple> scriptTuplesCollection) {

            this.Application = app;
            this.Version = version;
            this.Resources = templatesCollection;
            this.Culture = culture;
            FolderTemplate = templatesDirectoryName;

            SetStatementApplication();
            _scriptTuples = scriptTuplesCollection;
            CreateAssembly(scriptTuplesCollection);
            CodeAssembly = GetCode();
        }

        #endregion

        #region Propiedades

        /// <summary>
        /// Returns the list given to the tuple constructor. It is null when the single-script
        /// constructor was used.
        /// </summary>
        public List<CodeTuple> ScriptTuples {
            get {
                return _scriptTuples;
            }
        }

        /// <summary>
        /// Selects the interop library and the per-application branch in every generator. It is
        /// fixed at construction because the generated source is built only once, inside the
        /// constructor.
        /// </summary>
        public EOfficeApp Application { get; private set; }

        /// <summary>
        /// The color lists stay null until AddWords or a setter assigns them. Assignment stores the
        /// caller's list object itself, so later edits by the caller show through.
        /// </summary>
        public List<string> BlueWords {
            get;
            set;
        }

        /// <summary>
        /// VB source produced by GetCode at the end of construction. It is a snapshot: members
        /// added to _aClass afterwards appear only in a fresh GetCode call, not here.
        /// </summary>
        public string CodeAssembly { get; internal set; }

        public string Culture { get; private set; }

        /// <summary>
        /// Directory name passed to the constructors, kept exactly as given.
        /// </summary>
        public string FolderTemplate { get; private set; }

        public List<string> GreenWords {
            get;
            set;
        }

        public List<string> OrangeWords {
            get;
            set;
        }

        public List<string> PurpleWords {
            get;
            set;
        }

        public List<string> RedWords {
            get;
            set;
        }

        public List<string> Resources {
            get;
            set;
        }

        public int Version {
            get;
            set;
        }

        public List<string> YellowWords {
            get;
            set;
        }

        #endregion Propiedades

        #region Variables

        protected bool _disposed = false;
        /// <summary>
        /// The DynamicQuestion declaration inside _aNamespace. Every member helper adds to it, so
        /// CreateNamespace and CreateClass must run before any of them, or they fail on a null
        /// reference.
        /// </summary>
        internal CodeTypeDeclaration _aClass;
        internal CodeNamespace _aNamespace;
        /// <summary>
        /// Filled only by AddWords with EKeywordColor.Black. Unlike the other colors, it has no
        /// public property.
        /// </summary>
        internal List<string> _blackWords;
        /// <summary>
        /// Short application name for the chosen app, such as Excel.Application, set alongside the
        /// namespace in SetStatementApplication.
        /// </summary>
        internal string _officeApp;
        /// <summary>
        /// Interop namespace for the chosen application, imported by CreateNamespace and used to
        /// build _officeAppType.
        /// </summary>
        internal string _officeAppNs;
        /// <summary>
        /// Fully qualified interop type of the application object. It is used as the type of the
        /// _myOfficeApp field and the MyOfficeApp property, and after New in the generated
        /// constructor.
        /// </summary>
        internal string _officeAppType;
        internal List<CodeTuple> _scriptTuples;
        /// <summary>
        /// VB statements given to the single-script constructor, emitted verbatim as the body of
        /// ValidateQuestion.
        /// </summary>
        internal string _validationcode;

        #endregion Variables

        #region Métodos Públicos

        /// <summary>
        /// Replaces the list for one color rather than extending it, so a second call for the same
        /// color drops the earlier list. A color outside the listed cases is ignored without error.
        /// </summary>
        public void AddWords(List<string> value, EKeywordColor color) {

            switch (color) {
                case EKeywordColor.Red:
                    RedWords = value;
                    break;
                case EKeywordColor.Green:
                    GreenWords = value;
                    break;
                case EKeywordColor.Orange:
                    OrangeWords = value;
                    break;
                case EKeywordColor.Purple:
                    PurpleWords = value;
                    break;
                case EKeywordColor.Blue:
                    BlueWords = value;
                    break;
                case EKeywordColor.Yellow:
                    YellowWords = value;
                    break;
                case EKeywordColor.Black:
                    _blackWords = value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Renders _aNamespace as VB source with three-space indents, including its imports, the
        /// DynamicQuestion class and all its members. Snippet members are written out as their raw
        /// text, so an error inside them surfaces only when the VB source is compiled, not here.
        /// Each call renders the current CodeDOM tree anew.
        /// </summary>
        public string GetCode() {
            var provider = new VBCodeProvider();
            var options = new CodeGeneratorOptions {
                IndentString = new string(' ', 3)
            };
            var sb = new StringBuilder();
            var writer = new StringWriter(sb);

            provider.GenerateCodeFromNamespace(this._aNamespace, writer, options);
            return sb.ToString();
        }

        /// <summary>
        /// Sets up the mail profile that the generated Outlook constructor logs on to as ObviVan.
        /// The steps run in order: remove any existing ObviVan profile, rewrite the PRF template
        /// with the final PST path, write the new PRF, copy the PST, point Outlook's setup keys at
        /// the PRF and start the helper program. Any exception ends the sequence at the step where
        /// it happens and is swallowed, so later steps are silently skipped and the caller gets no
        /// signal.
        /// </summary>
        public void PreparingOutlook(string outlookPrf, string outlookPst, string sourcePath, string finalPath) {

            try {

                string srcProfileFullPath = Path.Combine(sourcePath, outlookPrf);
                string srcEmailFullPath = Path.Combine(sourcePath, outlookPst);
                // Extensions are added only to the final names. With finalPath "out", outlookPrf
                // "exam" and outlookPst "mail", the results are out\exam.prf and out\mail.pst,
                // while the sources are read as sourcePath\exam and sourcePath\mail.
                string finalProfileFullPath = Path.Combine(finalPath, string.Format("{0}.prf", outlookPrf));
                string finalEmailFullPath = Path.Combine(finalPath, string.Format("{0}.pst", outlookPst));

                // Any profile named ObviVan is removed from the current user's Profiles key before
                // the new files are written.
                if (ExistsOutlookProfile()) {
                    RemoveOutlookProfile();
                }

                // An empty result means the template was missing or could not be read. The PRF is
                // then not written, but the PST copy and the registry changes still run, and
                // ImportPRF names whatever file is already at the final PRF path, if any.
                string content = ReplaceOutlookProfilePersonalFolders(srcProfileFullPath, finalEmailFullPath);

                if (!string.IsNullOrEmpty(content)) {
                    CreateOutlookPRF(content, finalProfileFullPath);
                }

                // The mail store is copied from the source folder, where it is named as given.
                CreateOutlookPST(srcEmailFullPath, finalEmailFullPath);
                MakeOutlookRegistryChanges(finalProfileFullPath);

                // The helper program is started last, after the registry already names the PRF.
                PrepOutlookChanging();

            } catch (Exception) {
            }

        }

        #endregion

        #region Métodos Protegidos

        /// <summary>
        /// Adds a public MaximizeApp method that makes the application visible and then maximizes
        /// its window, using the window-state enum of the matching interop library. The property
        /// name is spliced into the VB text after "Me.", so it must name a member of the generated
        /// class; both builds pass MyOfficeApp. For an EOfficeApp value not listed, only the
        /// Visible line is emitted. The generated constructor calls this method for every
        /// application except Outlook.
        /// </summary>
        protected void CreateMaximizeAppMethod(string appProperty) {
            var sb = new StringBuilder();
            var method = new CodeMemberMethod {
                Name = "MaximizeApp",
                Attributes = MemberAttributes.Public
            };

            sb.AppendLine("Try");
            sb.AppendLine(string.Format("    Me.{0}.Visible = True", appProperty));

            switch (Application) {
                case EOfficeApp.WordPpr:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = WdWindowState.wdWindowStateMaximize", appProperty));
                    break;
                case EOfficeApp.WordWkb:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = WdWindowState.wdWindowStateMaximize", appProperty));
                    break;
                case EOfficeApp.ExcelSht:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = XlWindowState.xlMaximized", appProperty));
                    break;
                case EOfficeApp.ExcelBk:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = XlWindowState.xlMaximized", appProperty));
                    break;
                case EOfficeApp.PowerPointPr:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = PpWindowState.ppWindowMaximized", appProperty));
                    break;
                case EOfficeApp.AccessDb:
                    sb.AppendLine(string.Format("    Me.{0}.RunCommand(AcCommand.acCmdAppMaximize)", appProperty));
                    break;
                case EOfficeApp.OutlookMsg:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = OlWindowState.olMaximized", appProperty));
                    break;
            }

            // The catch is empty, so a failure to show or maximize still lets the generated method
            // return normally.
            sb.AppendLine("Catch Ex As System.Exception");
            sb.AppendLine("End Try");

            // The whole Try block is added as one snippet expression, so CodeDOM writes it out as
            // raw text inside the method body.
            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));
            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Adds a public MinimizeApp method built like MaximizeApp, but it does not touch Visible.
        /// For PowerPoint, the generated code first closes the active presentation through
        /// MyOfficeApp, whatever property name was passed, and then minimizes inside its own inner
        /// Try. Only a failure in that inner minimize step shows a message box; other failures are
        /// swallowed by the empty catches.
        /// </summary>
        protected void CreateMinimizeAppMethod(string appProperty) {
            var sb = new StringBuilder();
            var method = new CodeMemberMethod {
                Name = "MinimizeApp",
                Attributes = MemberAttributes.Public
            };
            sb.AppendLine("Try");

            switch (Application) {
                case EOfficeApp.WordPpr:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = WdWindowState.wdWindowStateMinimize", appProperty));
                    break;
                case EOfficeApp.WordWkb:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = WdWindowState.wdWindowStateMinimize", appProperty));
                    break;
                case EOfficeApp.ExcelSht:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = XlWindowState.xlMinimized", appProperty));
                    break;
                case EOfficeApp.ExcelBk:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = XlWindowState.xlMinimized", appProperty));
                    break;
                case EOfficeApp.PowerPointPr:
                    sb.AppendLine("   Try");
                    sb.AppendLine("       MyOfficeApp.ActivePresentation.Close()");
                    sb.AppendLine("   Catch ex As System.Exception");
                    sb.AppendLine("   End Try");
                    sb.AppendLine("   Try");
                    sb.AppendLine(string.Format("        Me.{0}.WindowState = PpWindowState.ppWindowMinimized", appProperty));
                    sb.AppendLine("   Catch ex As System.Exception");
                    sb.AppendLine("       msgbox(ex.Message)");
                    sb.AppendLine("   End Try");
                    break;
                case EOfficeApp.AccessDb:
                    sb.AppendLine(string.Format("    Me.{0}.RunCommand(AcCommand.acCmdAppMinimize)", appProperty));
                    break;
                case EOfficeApp.OutlookMsg:
                    sb.AppendLine(string.Format("    Me.{0}.WindowState = OlWindowState.olMinimized", appProperty));
                    break;
            }

            sb.AppendLine("Catch ex As System.Exception");
            sb.AppendLine("End Try");

            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));
            this._aClass.Members.Add(method);
        }

        #endregion

        #region Métodos Privados


        /// <summary>
        /// Output member order follows the call order here: the _myOfficeApp field, the Access-only
        /// path members, the MyOfficeApp property, the constructor, ValidateQuestion and then the
        /// helper methods.
        /// </summary>
        private void CreateAssembly() {
            this.CreateNamespace("ObviVan.Dynamic.Validations");

            this.CreateClass("DynamicQuestion");

            // The field is declared with the full interop type from SetStatementApplication; for
            // ExcelBk that is Microsoft.Office.Interop.Excel.Application.
            this.CreateMemberField("_myOfficeApp", _officeAppType);

            // Access gets two extra members. SetUserDbSavePath stores the name of the open
            // database from CurrentDb() when MyOfficeApp is set. GetUserDbSavePath returns that
            // name, or Nothing if the setter never ran or its call failed.
            if (Application == EOfficeApp.AccessDb) {
                this.CreateMemberField("_userDbSavePath", "String");
                CodeMemberMethod setUserDbSavePath = new CodeMemberMethod {
                    Name = "SetUserDbSavePath",
                    Attributes = MemberAttributes.Public
                };

                StringBuilder setUserDbSavePathSb = new StringBuilder();
                setUserDbSavePathSb.AppendLine("Try");
                setUserDbSavePathSb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                setUserDbSavePathSb.AppendLine("       _userDbSavePath = _myOfficeApp.CurrentDb().Name");
                setUserDbSavePathSb.AppendLine("    End If");
                setUserDbSavePathSb.AppendLine("Catch ex As System.Exception");
                setUserDbSavePathSb.AppendLine("End Try");

                // This body is added as a CodeSnippetStatement, while most helpers use snippet
                // expressions; either way CodeDOM writes the text out unchanged.
                setUserDbSavePath.Statements.Add(new CodeSnippetStatement(setUserDbSavePathSb.ToString()));
                _aClass.Members.Add(setUserDbSavePath);

                CodeMemberMethod getUserDbSavePath = new CodeMemberMethod {
                    Name = "GetUserDbSavePath",
                    Attributes = MemberAttributes.Public,
                    ReturnType = new CodeTypeReference("String")
                };

                getUserDbSavePath.Statements.Add(new CodeSnippetStatement("Return _userDbSavePath"));
                _aClass.Members.Add(getUserDbSavePath);
            }

            this.CreateProperty("MyOfficeApp", this._officeAppType, "_myOfficeApp");

            this.CreateConstructor("_myOfficeApp", _officeAppType);
            // The validation script becomes a public method returning Object. It takes a
            // ParamArray of Object, so callers may pass any number of arguments.
            this.CreateMethod("ValidateQuestion", "Object", _validationcode);

            // The helpers are added in this order here. The tuple build adds them in a different
            // order and adds three more; the order affects only where they appear in the generated
            // source.
            CreateCloseDialogBoxMethod("CloseDialogs");
            CreateMaximizeAppMethod("MyOfficeApp");
            CreateMinimizeAppMethod("MyOfficeApp");
            CreateCloseMethod("CloseApp");
            CreateFinalCloseMethod();

            CreateGarbageCollectorMethod("GarbageCollector");
        }

        /// <summary>
        /// In the tuple build, the constructor is added before any script method, and each tuple
        /// becomes a method in list order. An empty list yields a class with only the helpers. A
        /// null list makes the foreach throw before any helper is added, and the exception leaves
        /// the constructor.
        /// </summary>
        private void CreateAssembly(List<CodeTuple> scripts) {
            this.CreateNamespace("ObviVan.Dynamic.Validations");
            this.CreateClass("DynamicQuestion");
            this.CreateMemberField("_myOfficeApp", this._officeAppType);
            this.CreateProperty("MyOfficeApp", this._officeAppType, "_myOfficeApp");
            this.CreateConstructor("_myOfficeApp", this._officeAppType);

            foreach (CodeTuple item in scripts) {
                this.CreateMethod(item.MethodName, "Object", item.Code);
            }

            // These are the same Access-only members as in the single-script build, added here
            // after the script methods rather than before the property.
            if (Application == EOfficeApp.AccessDb) {
                this.CreateMemberField("_userDbSavePath", "String");
                CodeMemberMethod setUserDbSavePath = new CodeMemberMethod {
                    Name = "SetUserDbSavePath",
                    Attributes = MemberAttributes.Public
                };

                StringBuilder setUserDbSavePathSb = new StringBuilder();
                setUserDbSavePathSb.AppendLine("Try");
                setUserDbSavePathSb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                setUserDbSavePathSb.AppendLine("       _userDbSavePath = _myOfficeApp.CurrentDb().Name");
                setUserDbSavePathSb.AppendLine("    End If");
                setUserDbSavePathSb.AppendLine("Catch ex As System.Exception");
                setUserDbSavePathSb.AppendLine("End Try");

                setUserDbSavePath.Statements.Add(new CodeSnippetStatement(setUserDbSavePathSb.ToString()));
                _aClass.Members.Add(setUserDbSavePath);

                CodeMemberMethod getUserDbSavePath = new CodeMemberMethod {
                    Name = "GetUserDbSavePath",
                    Attributes = MemberAttributes.Public,
                    ReturnType = new CodeTypeReference("String")
                };

                getUserDbSavePath.Statements.Add(new CodeSnippetStatement("Return _userDbSavePath"));
                _aClass.Members.Add(getUserDbSavePath);
            }

            this.CreateCloseMethod("CloseApp");
            this.CreateCloseDialogBoxMethod("CloseDialogs");
            this.CreateMaximizeAppMethod("MyOfficeApp");
            this.CreateGarbageCollectorMethod("GarbageCollector");
            // These three helpers exist only in classes built from tuples. ExistsDirectory and
            // ExistsFile are private, so only the class's own script methods can call them, while
            // SaveAs is public.
            this.CreateExistsDirectoryMethod("ExistsDirectory");
            this.CreateExistsFileMethod("ExistsFile");
            this.CreateSaveAsMethod("SaveAs");
            CreateMinimizeAppMethod("MyOfficeApp");
            CreateFinalCloseMethod();


        }

        /// <summary>
        /// Must run after CreateNamespace, because it adds the new declaration to _aNamespace.
        /// Calling it again would add a second type and send all later members to that one.
        /// </summary>
        private void CreateClass(string name) {
            this._aClass = new CodeTypeDeclaration(name);
            this._aNamespace.Types.Add(this._aClass);
        }

        /// <summary>
        /// Adds a public method that tries to dismiss open dialogs of the automated application by
        /// keystroke. The enum is mapped to a process name without the .exe suffix, which is how
        /// Process.ProcessName reports names.
        /// </summary>
        private void CreateCloseDialogBoxMethod(string name) {
            StringBuilder sb = new StringBuilder();
            CodeMemberMethod method = new CodeMemberMethod {
                Name = name,
                Attributes = MemberAttributes.Public
            };

            string officeApp = string.Empty;

            switch (Application) {
                case EOfficeApp.WordPpr:
                    officeApp = "WINWORD";
                    break;
                case EOfficeApp.WordWkb:
                    officeApp = "WINWORD";
                    break;
                case EOfficeApp.ExcelSht:
                    officeApp = "EXCEL";
                    break;
                case EOfficeApp.ExcelBk:
                    officeApp = "EXCEL";
                    break;
                case EOfficeApp.PowerPointPr:
                    officeApp = "POWERPNT";
                    break;
                case EOfficeApp.AccessDb:
                    officeApp = "MSACCESS";
                    break;
                case EOfficeApp.OutlookMsg:
                    officeApp = "OUTLOOK";
                    break;
                default:
                    break;
            }

            // The generated code visits every process with that name, not only the one behind
            // MyOfficeApp. For each, it tries up to three times to bring the process to the front
            // with AppActivate and send Escape through SendKeys, waiting 50 ms and pumping
            // messages between tries. A failure ends the tries for that process only, and the scan
            // moves on to the next process.
            sb.AppendLine("Dim procs() = Process.GetProcesses");
            sb.AppendLine("Dim pr As Process");
            sb.AppendLine("For Each pr In procs");
            sb.AppendLine("    If (pr.ProcessName = \"" + officeApp + "\") Then");
            sb.AppendLine("        Dim cdb As Integer");
            sb.AppendLine("        For cdb = 1 To 3");
            sb.AppendLine("        Try");
            sb.AppendLine("            AppActivate(pr.Id)");
            sb.AppendLine("            System.Windows.Forms.SendKeys.Send(\"{ESC}\")");
            sb.AppendLine("            System.Threading.Thread.Sleep(50)");
            sb.AppendLine("            System.Windows.Forms.Application.DoEvents()");
            sb.AppendLine("        Catch ex As System.Exception");
            sb.AppendLine("            Exit For");
            sb.AppendLine("        End Try");
            sb.AppendLine("        Next");
            sb.AppendLine("    End If");
            sb.AppendLine("Next");

            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));
            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Adds a public method that closes all documents without saving, quits the application and
        /// releases the COM object. Each case is wrapped in a Try with an empty catch, so the
        /// generated method never throws. It does nothing when MyOfficeApp is Nothing, and its body
        /// is empty for an unlisted EOfficeApp.
        /// </summary>
        private void CreateCloseMethod(string name) {
            StringBuilder sb = new StringBuilder();
            CodeMemberMethod method = new CodeMemberMethod {
                Name = name,
                Attributes = MemberAttributes.Public
            };

            switch (Application) {
                case EOfficeApp.WordPpr:
                    sb.AppendLine("Try");
                    sb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("        Dim procs() = Process.GetProcesses");
                    sb.AppendLine("        Dim pr As Process");
                    sb.AppendLine("        For Each pr In procs");
                    sb.AppendLine("            If (pr.ProcessName = \"WINWORD\") Then");
                    // The document loop relies on VB evaluating the For limit only once, so b is
                    // reread after each close just to stop early. With three documents, a runs
                    // from 1 to 3, the count falls from 2 to 1 to 0, and the loop exits at zero.
                    // The process scan only checks that some WINWORD process exists: Exit For
                    // leaves it after the first match, and Quit runs even when no match was found.
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Documents.Count");
                    sb.AppendLine("                For a = 1 To b");
                    sb.AppendLine("                    MyOfficeApp.ActiveDocument.Close(SaveChanges:=False)");
                    sb.AppendLine("                    b = MyOfficeApp.Documents.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        Next");
                    // FinalReleaseComObject drops the wrapper's reference count to zero right
                    // after Quit. The property is then cleared, so later generated calls that
                    // check for Nothing skip their work.
                    sb.AppendLine("        MyOfficeApp.Quit()");
                    sb.AppendLine("        If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("            System.Runtime.InteropServices.Marshal.FinalReleaseComObject( MyOfficeApp )");
                    sb.AppendLine("            MyOfficeApp = Nothing");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                case EOfficeApp.WordWkb:
                    sb.AppendLine("Try");
                    sb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("        Dim procs() = Process.GetProcesses");
                    sb.AppendLine("        Dim pr As Process");
                    sb.AppendLine("        For Each pr In procs");
                    sb.AppendLine("            If (pr.ProcessName = \"WINWORD\") Then");
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Documents.Count");
                    sb.AppendLine("                For a = 1 To b");
                    sb.AppendLine("                    MyOfficeApp.ActiveDocument.Close(SaveChanges:=False)");
                    sb.AppendLine("                    b = MyOfficeApp.Documents.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        Next");
                    sb.AppendLine("        MyOfficeApp.Quit()");
                    sb.AppendLine("        If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(MyOfficeApp)");
                    sb.AppendLine("            MyOfficeApp = Nothing");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                case EOfficeApp.ExcelSht:
                    sb.AppendLine("Try");
                    sb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("        Dim procs() = Process.GetProcesses");
                    sb.AppendLine("        Dim pr As Process");
                    sb.AppendLine("        For Each pr In procs");
                    sb.AppendLine("            If (pr.ProcessName = \"EXCEL\") Then");
                    // Same scheme as Word, but over Workbooks and ActiveWorkbook instead of
                    // Documents.
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Workbooks.Count");
                    sb.AppendLine("                For a = 1 To b");
                    sb.AppendLine("                    MyOfficeApp.ActiveWorkbook.Close(SaveChanges:=False)");
                    sb.AppendLine("                    b = MyOfficeApp.Workbooks.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        Next");
                    sb.AppendLine("        MyOfficeApp.Quit()");
                    sb.AppendLine("        If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(MyOfficeApp)");
                    sb.AppendLine("            MyOfficeApp = Nothing");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                case EOfficeApp.ExcelBk:
                    sb.AppendLine("Try");
                    sb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("        Dim procs() = Process.GetProcesses");
                    sb.AppendLine("        Dim pr As Process");
                    sb.AppendLine("        For Each pr In procs");
                    sb.AppendLine("            If (pr.ProcessName = \"EXCEL\") Then");
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Workbooks.Count");
                    sb.AppendLine("                For a = 1 To b");
                    sb.AppendLine("                    MyOfficeApp.ActiveWorkbook.Close(SaveChanges:=False)");
                    sb.AppendLine("                    b = MyOfficeApp.Workbooks.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        Next");
                    sb.AppendLine("        MyOfficeApp.Quit()");
                    sb.AppendLine("        If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(MyOfficeApp)");
                    sb.AppendLine("            MyOfficeApp = Nothing");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                // PowerPoint closes only the active presentation, then minimizes and hides the
                // window before quitting; any other open presentations are left for Quit to
                // handle.
                case EOfficeApp.PowerPointPr:
                    sb.AppendLine("Try");
                    sb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("        MyOfficeApp.ActivePresentation.Close()");
                    sb.AppendLine("        MyOfficeApp.WindowState = PpWindowState.ppWindowMinimized");
                    sb.AppendLine("        MyOfficeApp.Visible = False");
                    sb.AppendLine("        MyOfficeApp.Quit()");
                    sb.AppendLine("        If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(MyOfficeApp)");
                    sb.AppendLine("            MyOfficeApp = Nothing");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                case EOfficeApp.AccessDb:
                    sb.AppendLine("Try");
                    sb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                    // Access closes the current database only when CurrentObjectType differs from
                    // acDefault. It then quits with acQuitSaveNone, so nothing is saved on the way
                    // out.
                    sb.AppendLine("        If MyOfficeApp.CurrentObjectType <> AcObjectType.acDefault Then");
                    sb.AppendLine("MyOfficeApp.CloseCurrentDatabase()");
                    sb.AppendLine("        End If");
                    sb.AppendLine("        MyOfficeApp.Quit(Option:=Microsoft.Office.Interop.Access.AcQuitOption.acQuitSaveNone)");
                    sb.AppendLine("        If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(MyOfficeApp)");
                    sb.AppendLine("            MyOfficeApp = Nothing");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                // Outlook deletes every item in the default inbox and then quits.
                case EOfficeApp.OutlookMsg:
                    sb.AppendLine("Try");
                    sb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("        Dim ofInbox As Microsoft.Office.Interop.Outlook.Folder = Me.MyOfficeApp.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox)");
                    sb.AppendLine("        If ofInbox IsNot Nothing Then");
                    // The items are listed first: deleting while enumerating the inbox skips items.
                    sb.AppendLine("            Dim inboxItems As New List(Of Object)");
                    sb.AppendLine("            For Each item As Object In ofInbox.Items");
                    sb.AppendLine("                inboxItems.Add(item)");
                    sb.AppendLine("            Next");
                    sb.AppendLine("            For Each item As Object In inboxItems");
                    sb.AppendLine("                item.Delete()");
                    sb.AppendLine("            Next");
                    sb.AppendLine("            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(ofInbox)");
                    sb.AppendLine("            ofInbox = Nothing");
                    sb.AppendLine("        End If");
                    sb.AppendLine("        MyOfficeApp.Quit()");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch Ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                default:
                    break;
            }

            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));
            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Adds the generated class's public parameterless constructor. For every application
        /// except PowerPoint, it first assigns a New instance of the interop type to the field. The
        /// type-reference text carries the New keyword, so the emitted assignment reads as a
        /// construction.
        /// </summary>
        private void CreateConstructor(string member, string type) {
            CodeConstructor ctor = new CodeConstructor {
                Attributes = MemberAttributes.Public
            };

            if (this.Application != EOfficeApp.PowerPointPr) {
                CodeAssignStatement assignSt = new CodeAssignStatement {
                    Left = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member),
                    Right = new CodeTypeReferenceExpression(string.Format("New {0}", type))
                };
                ctor.Statements.Add(assignSt);
            }

            // Outlook logs on to the MAPI namespace with the profile name ObviVan, the profile
            // that PreparingOutlook sets up, using an empty password; the two trailing True
            // arguments are passed to Logon as given. This is the only case that does not call
            // MaximizeApp.
            if (this.Application == EOfficeApp.OutlookMsg) {
                ctor.Statements.Add(new CodeSnippetExpression("Dim mapiNameSpace As Microsoft.Office.Interop.Outlook.NameSpace = Me.MyOfficeApp.GetNamespace(\"mapi\")"));
                ctor.Statements.Add(new CodeSnippetExpression("mapiNameSpace.Logon(\"ObviVan\", \"\", True, True)"));
            } else if (this.Application == EOfficeApp.PowerPointPr) {

                // PowerPoint attaches to a running instance through GetActiveObject and creates a
                // new one only when none is found. GetActiveObject throws a COMException when
                // PowerPoint is not already registered as running, so the catch is where New runs
                // in that case. Exceptions of any other type are not caught and leave the
                // generated constructor.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Try");
                sb.AppendLine("Dim app As Microsoft.Office.Interop.PowerPoint.Application = Nothing");
                sb.AppendLine("app = DirectCast(System.Runtime.InteropServices.Marshal.GetActiveObject( \"PowerPoint.Application\" ), Microsoft.Office.Interop.PowerPoint.Application)");
                sb.AppendLine("If app IsNot Nothing Then");
                sb.AppendLine("_myOfficeApp = app");
                sb.AppendLine("Else");
                sb.AppendLine("_myOfficeApp = New Microsoft.Office.Interop.PowerPoint.Application()");
                sb.AppendLine("End If");
                sb.AppendLine("Catch ex As System.Runtime.InteropServices.COMException");
                sb.AppendLine("'MessageBox.Show(ex.Message)");
                sb.AppendLine("_myOfficeApp = New Microsoft.Office.Interop.PowerPoint.Application()");
                sb.AppendLine("End Try");

                ctor.Statements.Add(new CodeSnippetExpression(sb.ToString()));
                ctor.Statements.Add(new CodeSnippetExpression("MaximizeApp()"));
            } else {
                ctor.Statements.Add(new CodeSnippetExpression("MaximizeApp()"));
            }

            this._aClass.Members.Add(ctor);
        }

        /// <summary>
        /// Private helper in the generated class that creates the directory when it is missing and
        /// returns whether the directory exists afterwards. Any exception, such as an invalid path
        /// or a denied create, gives False.
        /// </summary>
        private void CreateExistsDirectoryMethod(string name) {
            StringBuilder sb = new StringBuilder();

            CodeMemberMethod method = new CodeMemberMethod {
                Name = name,
                Attributes = MemberAttributes.Private,
                ReturnType = new CodeTypeReference("Boolean")
            };
            method.Parameters.Add(new CodeParameterDeclarationExpression("String", "path"));

            sb.AppendLine("Try");
            sb.AppendLine("If (Not Directory.Exists(path)) Then");
            sb.AppendLine("Directory.CreateDirectory(path)");
            sb.AppendLine("End If");
            sb.AppendLine("Return Directory.Exists(path)");
            sb.AppendLine("Catch ex As System.Exception");
            sb.AppendLine("Return False");
            sb.AppendLine("End Try");

            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));

            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Returns File.Exists for the given path; IO.File resolves through the System import. Any
        /// exception gives False.
        /// </summary>
        private void CreateExistsFileMethod(string name) {
            StringBuilder sb = new StringBuilder();

            CodeMemberMethod method = new CodeMemberMethod {
                Name = name,
                Attributes = MemberAttributes.Private,
                ReturnType = new CodeTypeReference("Boolean")
            };
            method.Parameters.Add(new CodeParameterDeclarationExpression("String", "file"));

            sb.AppendLine("Try");
            sb.AppendLine("    Return IO.File.Exists(file)");
            sb.AppendLine("Catch ex As System.Exception");
            sb.AppendLine("    Return False");
            sb.AppendLine("End Try");

            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));

            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Adds FinalCloseApp, which closes open documents in a per-application Try. A shared tail
        /// outside that Try then quits the application, releases the COM object and clears the
        /// property. The tail is appended for every EOfficeApp value, including unlisted ones, and
        /// has no Try of its own, so an error from Quit or the release reaches the caller.
        /// </summary>
        private void CreateFinalCloseMethod() {
            StringBuilder sb = new StringBuilder();
            CodeMemberMethod method = new CodeMemberMethod {
                Name = "FinalCloseApp",
                Attributes = MemberAttributes.Public
            };

            switch (Application) {
                case EOfficeApp.WordPpr:
                    sb.AppendLine("Try");
                    sb.AppendLine("    Dim procs() = Process.GetProcesses");
                    sb.AppendLine("    Dim pr As Process");
                    sb.AppendLine("    For Each pr In procs");
                    // Unlike CloseApp, the document loop here sits inside the process scan and
                    // runs only when a WINWORD process is found and MyOfficeApp is set. The Exit
                    // For after the document loop leaves the process scan after the first such
                    // process.
                    sb.AppendLine("        If (pr.ProcessName = \"WINWORD\") Then");
                    sb.AppendLine("            If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Documents.Count");
                    sb.AppendLine("                For a = 1 To b");
                    sb.AppendLine("                    MyOfficeApp.ActiveDocument.Close(SaveChanges:=False)");
                    sb.AppendLine("                    b = MyOfficeApp.Documents.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    Next");
                    sb.AppendLine("Catch Ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                case EOfficeApp.WordWkb:
                    sb.AppendLine("Try");
                    sb.AppendLine("    Dim procs() = Process.GetProcesses");
                    sb.AppendLine("    Dim pr As Process");
                    sb.AppendLine("    For Each pr In procs");
                    sb.AppendLine("        If (pr.ProcessName = \"WINWORD\") Then");
                    sb.AppendLine("            If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Documents.Count");
                    sb.AppendLine("                For a = 1 To b");
                    sb.AppendLine("                    MyOfficeApp.ActiveDocument.Close(SaveChanges:=False)");
                    sb.AppendLine("                    b = MyOfficeApp.Documents.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    Next");
                    sb.AppendLine("Catch Ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                case EOfficeApp.ExcelSht:
                    sb.AppendLine("Try");
                    sb.AppendLine("    Dim procs() = Process.GetProcesses");
                    sb.AppendLine("    Dim pr As Process");
                    sb.AppendLine("    For Each pr In procs");
                    sb.AppendLine("        If (pr.ProcessName = \"EXCEL\") Then");
                    sb.AppendLine("            If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Workbooks.Count");
                    sb.AppendLine("                For a = 1 To b");
                    sb.AppendLine("                    MyOfficeApp.ActiveWorkbook.Close(SaveChanges:=False)");
                    sb.AppendLine("                    b = MyOfficeApp.Workbooks.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    Next");
                    sb.AppendLine("Catch Ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                case EOfficeApp.ExcelBk:
                    sb.AppendLine("Try");
                    sb.AppendLine("    Dim procs() = Process.GetProcesses");
                    sb.AppendLine("    Dim pr As Process");
                    sb.AppendLine("    For Each pr In procs");
                    sb.AppendLine("        If (pr.ProcessName = \"EXCEL\") Then");
                    sb.AppendLine("            If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Workbooks.Count");
                    sb.AppendLine("                For a = 1 To b");
                    sb.AppendLine("                    MyOfficeApp.ActiveWorkbook.Close(SaveChanges:=False)");
                    sb.AppendLine("                    b = MyOfficeApp.Workbooks.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    Next");
                    sb.AppendLine("Catch Ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                case EOfficeApp.PowerPointPr:
                    sb.AppendLine("Try");
                    sb.AppendLine("    Dim procs() = Process.GetProcesses");
                    sb.AppendLine("    Dim pr As Process");
                    sb.AppendLine("    For Each pr In procs");
                    sb.AppendLine("        If (pr.ProcessName = \"POWERPNT\") Then");
                    sb.AppendLine("            If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("                Dim a, b As Int16");
                    sb.AppendLine("                b = MyOfficeApp.Presentations.Count");
                    sb.AppendLine("                For a = 1 To b");
                    // PowerPoint is the only case that saves: each presentation has Final cleared,
                    // is saved in place and is then closed. With two presentations, b starts at 2
                    // and the loop stops after the second close, when the count reads 0.
                    sb.AppendLine("                    MyOfficeApp.ActivePresentation.Final = False");
                    sb.AppendLine("                    MyOfficeApp.ActivePresentation.Save()");
                    sb.AppendLine("                    MyOfficeApp.ActivePresentation.Close()");
                    sb.AppendLine("                    b = MyOfficeApp.Presentations.Count");
                    sb.AppendLine("                    If b < 1 Then");
                    sb.AppendLine("                        Exit For");
                    sb.AppendLine("                    End If");
                    sb.AppendLine("                Next");
                    sb.AppendLine("                Exit For");
                    sb.AppendLine("            End If");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    Next");
                    sb.AppendLine("Catch Ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                // For Access, only the database is closed here. Quitting happens in the shared
                // tail, without the acQuitSaveNone argument that CloseApp passes.
                case EOfficeApp.AccessDb:
                    sb.AppendLine("Try");
                    sb.AppendLine("    If MyOfficeApp IsNot Nothing Then");
                    sb.AppendLine("        If MyOfficeApp.CurrentObjectType <> AcObjectType.acDefault Then");
                    sb.AppendLine("            MyOfficeApp.CloseCurrentDatabase()");
                    sb.AppendLine("        End If");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch Ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                // Outlook deletes the default inbox's items. MyOfficeApp is not checked for
                // Nothing in this case, so a missing object raises inside the Try and is
                // swallowed.
                case EOfficeApp.OutlookMsg:
                    sb.AppendLine("Try");
                    sb.AppendLine("    Dim ofInbox As Microsoft.Office.Interop.Outlook.Folder = Me.MyOfficeApp.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox)");
                    sb.AppendLine("    If ofInbox IsNot Nothing Then");
                    sb.AppendLine("        For Each item As Object In ofInbox.Items");
                    sb.AppendLine("            item.Delete()");
                    sb.AppendLine("        Next");
                    sb.AppendLine("        System.Runtime.InteropServices.Marshal.FinalReleaseComObject( ofInbox )");
                    sb.AppendLine("        ofInbox = Nothing");
                    sb.AppendLine("    End If");
                    sb.AppendLine("Catch Ex As System.Exception");
                    sb.AppendLine("End Try");
                    break;
                default:
                    break;
            }
            // This check guards the tail, so calling FinalCloseApp after CloseApp, which already
            // cleared the property, runs only the per-application part.
            sb.AppendLine("If MyOfficeApp IsNot Nothing Then");
            sb.AppendLine("    MyOfficeApp.Quit()");
            sb.AppendLine("    System.Runtime.InteropServices.Marshal.FinalReleaseComObject( MyOfficeApp )");
            sb.AppendLine("    MyOfficeApp = Nothing");
            sb.AppendLine("End If");

            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));
            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Adds a private method that runs two rounds of collection and finalizer waits. The second
        /// round collects objects that became unreachable only once the first round's finalizers
        /// ran, which is how leftover COM wrappers get released. Being private, it can be called
        /// only from code inside the generated class.
        /// </summary>
        private void CreateGarbageCollectorMethod(string name) {
            StringBuilder sb = new StringBuilder();

            CodeMemberMethod method = new CodeMemberMethod {
                Name = name,
                Attributes = MemberAttributes.Private
            };

            sb.AppendLine("GC.Collect()");
            sb.AppendLine("GC.WaitForPendingFinalizers()");
            sb.AppendLine("GC.Collect()");
            sb.AppendLine("GC.WaitForPendingFinalizers()");

            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));

            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Declares a private field. The type text is written as given, so it must be a VB type
        /// name such as String or a full interop type.
        /// </summary>
        private void CreateMemberField(string name, string type) {
            var mf = new CodeMemberField(type, name) {
                Attributes = MemberAttributes.Private
            };
            this._aClass.Members.Add(mf);
        }

        /// <summary>
        /// Every script method is public, returns the given type and takes one parameter whose name
        /// text includes the ParamArray keyword, so the keyword lands in the emitted parameter
        /// list. Inside the script, arguments are read as Parameters(0), Parameters(1) and so on.
        /// The statements string is emitted verbatim as the body, so it must be valid VB that can
        /// use MyOfficeApp and the imported namespaces.
        /// </summary>
        private void CreateMethod(string name, string returnType, string statements) {
            var method = new CodeMemberMethod {
                Name = name,
                Attributes = MemberAttributes.Public,
                ReturnType = new CodeTypeReference(returnType)
            };
            method.Parameters.Add(new CodeParameterDeclarationExpression("Object()", "ParamArray Parameters"));
            method.Statements.Add(new CodeSnippetExpression(statements));
            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Replaces any previous namespace and imports the namespaces the snippet code relies on.
        /// These include System.Diagnostics for Process, System.Windows.Forms for MessageBox and
        /// SendKeys, and the interop namespace chosen in SetStatementApplication, which is why that
        /// method must run first.
        /// </summary>
        private void CreateNamespace(string name) {
            this._aNamespace = new CodeNamespace(name);
            this._aNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.VisualBasic"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("System"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("System.Diagnostics"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("System.Text"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("System.IO"));
            // System.Environment is a class; VB Imports accepts a type, which lets scripts use its
            // shared members without qualifying them.
            this._aNamespace.Imports.Add(new CodeNamespaceImport("System.Environment"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("System.Xml"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("System.Windows.Forms"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.Office.Core"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.Win32"));
            this._aNamespace.Imports.Add(new CodeNamespaceImport(this._officeAppNs));

            // Access classes also import the DAO interop namespace; VB treats the lowercase
            // "interop" as the same name.
            if (Application == EOfficeApp.AccessDb) {
                this._aNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.Office.interop.access.dao"));
            }

        }

        /// <summary>
        /// Writes the rewritten profile and then marks it hidden. The old file is deleted first
        /// because the StreamWriter constructor opens with FileMode.Create, which cannot open a
        /// hidden file, so overwriting the previous run's hidden PRF would fail.
        /// </summary>
        private void CreateOutlookPRF(string content, string prfFnlPath) {
            if (File.Exists(prfFnlPath)) {
                File.Delete(prfFnlPath);
            }

            StreamWriter sw = new StreamWriter(prfFnlPath);
            sw.WriteLine(content);
            sw.Flush();
            sw.Close();

            FileInfo fileInfo = new FileInfo(prfFnlPath);
            fileInfo.Attributes = fileInfo.Attributes | FileAttributes.Hidden;
        }

        /// <summary>
        /// File.Copy is called without overwrite, so an existing target is deleted first. A missing
        /// source makes File.Copy throw, and PreparingOutlook's catch absorbs that exception and
        /// skips the registry steps.
        /// </summary>
        private void CreateOutlookPST(string pstSrcPath, string pstFnlPath) {
            if (File.Exists(pstFnlPath)) {
                File.Delete(pstFnlPath);
            }

            File.Copy(pstSrcPath, pstFnlPath);
        }

        /// <summary>
        /// Adds a public read-write property whose getter returns the named member of Me and whose
        /// setter assigns the incoming value to it, so generated code can use MyOfficeApp and the
        /// field interchangeably.
        /// </summary>
        private void CreateProperty(string name, string type, string member) {
            CodeMemberProperty property = new CodeMemberProperty {
                Name = name,
                Attributes = MemberAttributes.Public,
                Type = new CodeTypeReference(type),
                HasGet = true,
                HasSet = true
            };
            property.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member)));
            property.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member), new CodePropertySetValueReferenceExpression()));
            this._aClass.Members.Add(property);
        }

        /// <summary>
        /// Adds a public SaveAs method to tuple-built classes. The target path is Parameters(0),
        /// and for Access Parameters(1) is the path of the database file to copy. Both reads come
        /// before the Try, so a missing argument raises to the caller instead of reaching the
        /// message box.
        /// </summary>
        private void CreateSaveAsMethod(string name) {
            StringBuilder sb = new StringBuilder();
            CodeMemberMethod method = new CodeMemberMethod {
                Name = name,
                Attributes = MemberAttributes.Public
            };
            method.Parameters.Add(new CodeParameterDeclarationExpression("Object()", "ParamArray Parameters"));

            sb.AppendLine("Dim filePath As String = Parameters(0).ToString()");

            if (Application == EOfficeApp.AccessDb) {
                sb.AppendLine("Dim sourcePath As String = Parameters(1).ToString()");
            }

            sb.AppendLine("Try");
            sb.AppendLine("    If MyOfficeApp Is Nothing Then");
            sb.AppendLine("        Return");
            sb.AppendLine("    End If");
            // Alerts are switched off during the save so Office does not stop to prompt; Access
            // uses DoCmd.SetWarnings for the same toggle.
            sb.AppendLine(Application == EOfficeApp.AccessDb ? "    Me.MyOfficeApp.DoCmd.SetWarnings(False)" : "    Me.MyOfficeApp.DisplayAlerts = False");

            switch (Application) {
                case EOfficeApp.WordPpr:
                    sb.AppendLine("    Me.MyOfficeApp.ActiveDocument.SaveAs2(FileName:=filePath, Password:=\"\", AddToRecentFiles:=False, WritePassword:=\"\", ReadOnlyRecommended:=False)");
                    break;
                case EOfficeApp.WordWkb:
                    sb.AppendLine("    Me.MyOfficeApp.ActiveDocument.SaveAs2(FileName:=filePath, Password:=\"\", AddToRecentFiles:=False,WritePassword:=\"\", ReadOnlyRecommended:=False)");
                    break;
                case EOfficeApp.ExcelSht:
                    sb.AppendLine("    Me.MyOfficeApp.ActiveWorkbook.SaveAs(fileName:=filePath, Password:=\"\", WriteResPassword:=\"\", ReadOnlyRecommended:=False, CreateBackup:=False)");
                    break;
                case EOfficeApp.ExcelBk:
                    sb.AppendLine("    Me.MyOfficeApp.ActiveWorkbook.SaveAs(fileName:=filePath, Password:=\"\", WriteResPassword:=\"\", ReadOnlyRecommended:=False, CreateBackup:=False)");
                    break;
                // Access saves the current object with DoCmd.Save and then copies the database
                // file from sourcePath to filePath, overwriting any existing file.
                case EOfficeApp.AccessDb:
                    sb.AppendLine("    Me.MyOfficeApp.DoCmd.Save()");
                    sb.AppendLine("    System.IO.File.Copy(sourcePath, filePath,True)");
                    break;
                // PowerPoint saves in the Open XML presentation format whatever extension filePath
                // has. Outlook has no case here, so for Outlook the method only toggles alerts.
                case EOfficeApp.PowerPointPr:
                    sb.AppendLine("    With Me.MyOfficeApp.ActivePresentation");
                    sb.AppendLine("        .SaveAs( FileName:=filePath, FileFormat:=PpSaveAsFileType.ppSaveAsOpenXMLPresentation )");
                    sb.AppendLine("    End With");
                    break;
                default:
                    break;
            }

            sb.AppendLine(Application == EOfficeApp.AccessDb ? "    Me.MyOfficeApp.DoCmd.SetWarnings(True)" : "    Me.MyOfficeApp.DisplayAlerts = True");
            sb.AppendLine("Catch ex As System.Exception");
            // The catch turns alerts back on before showing the error, so a failed save does not
            // leave prompts disabled. It does not rethrow.
            sb.AppendLine(Application == EOfficeApp.AccessDb ? "    Me.MyOfficeApp.DoCmd.SetWarnings(True)" : "    Me.MyOfficeApp.DisplayAlerts = True");
            sb.AppendLine("    MessageBox.Show(ex.Message)");
            sb.AppendLine("End Try");

            method.Statements.Add(new CodeSnippetExpression(sb.ToString()));
            this._aClass.Members.Add(method);
        }

        /// <summary>
        /// Looks for a profile subkey named exactly ObviVan, compared case-sensitively, under the
        /// current user's Windows Messaging Subsystem Profiles key.
        /// </summary>
        private bool ExistsOutlookProfile() {
            bool found = false;

            int index = 0;
            string value = string.Empty;
            index = 1;
            // The key is reopened and the name list fetched again on every pass. The 1-based index
            // is shifted down by one when indexing GetSubKeyNames, so with two profiles the loop
            // reads entries 0 and 1.
            for (; index <= Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\WINDOWS NT\CurrentVersion\Windows Messaging Subsystem\Profiles\", false).SubKeyCount; index++) {
                value = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\WINDOWS NT\CurrentVersion\Windows Messaging Subsystem\Profiles\", false).GetSubKeyNames()[index - 1];
                if (value == "ObviVan") {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Points Outlook 14.0's setup keys for the current user at the new PRF and writes policy
        /// values under Software\Policies for that version. The Setup key must already exist,
        /// because it is opened rather than created, while the policy keys are created first, which
        /// simply opens them when present. Any exception stops the remaining writes and is
        /// swallowed.
        /// </summary>
        private void MakeOutlookRegistryChanges(string prfFnlPath) {
            RegistryKey registryKey = null;

            try {

                registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\14.0\Outlook\Setup\", true);
                // First-Run is written as the string "0", and ImportPRF names the profile file for
                // Outlook to import.
                registryKey.SetValue("First-Run", "0");
                registryKey.SetValue("ImportPRF", prfFnlPath, RegistryValueKind.String);

                Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Office\14.0\Outlook\Setup\", RegistryKeyPermissionCheck.ReadWriteSubTree);
                Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Office\14.0\Outlook\Options\", RegistryKeyPermissionCheck.ReadWriteSubTree);

                registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Policies\Microsoft\Office\14.0\Outlook\Setup\", true);
                // The policy values are passed as strings with RegistryValueKind.DWord, and
                // SetValue converts them to 32-bit numbers before writing.
                registryKey.SetValue("ModifyAccounts", "1", RegistryValueKind.DWord);

                registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Policies\Microsoft\Office\14.0\Outlook\Options\", true);
                registryKey.SetValue("DisableExchange", "1", RegistryValueKind.DWord);
                registryKey.SetValue("DisableHTTP", "1", RegistryValueKind.DWord);
                registryKey.SetValue("DisableIMAP", "1", RegistryValueKind.DWord);
                registryKey.SetValue("DisableOtherTypes", "1", RegistryValueKind.DWord);
                registryKey.SetValue("DisablePOP3", "1", RegistryValueKind.DWord);

                Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Office\14.0\Outlook\Security\", RegistryKeyPermissionCheck.ReadWriteSubTree);
                registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Policies\Microsoft\Office\14.0\Outlook\Security\", true);
                registryKey.SetValue("AdminSecurityMode", "3", RegistryValueKind.DWord);
                registryKey.SetValue("Level", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptOOMAddressBookAccess", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptOOMAddressInformationAccess", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptOOMAddressUserPropertyFind", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptOOMFormulaAccess", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptOOMMeetingTaskRequestResponse", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptOOMSaveAs", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptOOMSend", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptSimpleMAPINameResolve", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptSimpleMAPIOpenMessage", "2", RegistryValueKind.DWord);
                registryKey.SetValue("PromptSimpleMAPISend", "2", RegistryValueKind.DWord);
            } catch (Exception) {

            } finally {
                if (registryKey != null) {
                    registryKey.Close();
                }
            }

        }

        /// <summary>
        /// Starts PrepOutlook3264Changing.exe from the application's base directory if the file is
        /// there, and returns at once without waiting for it or checking its result. When the file
        /// is absent, nothing happens.
        /// </summary>
        private void PrepOutlookChanging() {
            string prepOfficeFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrepOutlook3264Changing.exe");

            if (File.Exists(prepOfficeFullPath)) {
                Process.Start(prepOfficeFullPath);
            }
        }

        private void RemoveOutlookProfile() {
            short index = 0;
            string value = string.Empty;
            index = 1;
            // This is the same 1-based walk as in ExistsOutlookProfile, with the counter held in a
            // short. The key is reopened writable only for the delete and closed after it. The loop
            // stops after the first match because deleting changes `SubKeyCount` and the name order.
            for (; index <= Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\WINDOWS NT\CurrentVersion\Windows Messaging Subsystem\Profiles\", false).SubKeyCount; index++) {
                value = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\WINDOWS NT\CurrentVersion\Windows Messaging Subsystem\Profiles\", false).GetSubKeyNames()[index - 1];
                if (value == "ObviVan") {
                    // A mail profile keeps its settings in child keys, so the whole tree is deleted.
                    RegistryKey profiles = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\WINDOWS NT\CurrentVersion\Windows Messaging Subsystem\Profiles\", true);
                    profiles.DeleteSubKeyTree(value);
                    profiles.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the template text with the PST path filled in, or an empty string when the
        /// template is missing or cannot be read. A read error is written to the trace output and
        /// not raised; the empty string is how PreparingOutlook knows not to write a PRF.
        /// </summary>
        private string ReplaceOutlookProfilePersonalFolders(string prfSrcPath, string pstFnlPath) {
            try {
                if (!File.Exists(prfSrcPath)) {
                    return string.Empty;
                }

                StreamReader sr = new StreamReader(prfSrcPath);
                // Only the exact text "PathAndFilenameToPersonalFoldersDorreLor=" is replaced. A
                // template without it is returned unchanged, and the profile then keeps whatever
                // path it had.
                string content = sr.ReadToEnd().Replace("PathAndFilenameToPersonalFoldersDorreLor=", "PathAndFilenameToPersonalFolders=" + pstFnlPath);
                sr.Close();

                return content;
            } catch (Exception ex) {
                Trace.WriteLine(ex.Message);
                return string.Empty;
            }

        }

        /// <summary>
        /// Maps the EOfficeApp value to an interop namespace and an application name, then derives
        /// the full type name from the namespace. ExcelSht and ExcelBk both give
        /// Microsoft.Office.Interop.Excel.Application, and the two Word values likewise share one
        /// type. For an unlisted value both strings stay null and the type becomes just
        /// ".Application", because string.Format writes a null argument as nothing.
        /// </summary>
        private void SetStatementApplication() {

            switch (this.Application) {
                case EOfficeApp.WordPpr:
                    this._officeAppNs = "Microsoft.Office.Interop.Word";
                    this._officeApp = "Word.Application";
                    break;
                case EOfficeApp.WordWkb:
                    this._officeAppNs = "Microsoft.Office.Interop.Word";
                    this._officeApp = "Word.Application";
                    break;
                case EOfficeApp.ExcelSht:
                    this._officeAppNs = "Microsoft.Office.Interop.Excel";
                    this._officeApp = "Excel.Application";
                    break;
                case EOfficeApp.ExcelBk:
                    this._officeAppNs = "Microsoft.Office.Interop.Excel";
                    this._officeApp = "Excel.Application";
                    break;
                case EOfficeApp.PowerPointPr:
                    this._officeAppNs = "Microsoft.Office.Interop.PowerPoint";
                    this._officeApp = "PowerPoint.Application";
                    break;
                case EOfficeApp.AccessDb:
                    this._officeAppNs = "Microsoft.Office.Interop.Access";
                    this._officeApp = "Access.Application";
                    break;
                case EOfficeApp.OutlookMsg:
                    this._officeAppNs = "Microsoft.Office.Interop.Outlook";
                    this._officeApp = "Outlook.Application";
                    break;
                default:
                    break;
            }

            this._officeAppType = string.Format("{0}.Application", this._officeAppNs);
        }

        #endregion

    }

}
