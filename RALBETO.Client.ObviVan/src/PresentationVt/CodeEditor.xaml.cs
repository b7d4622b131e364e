/*
 * Lets a user edit, compile-check and store the VB script of each question in a validation test,
 * and start a trial run of the test. On load, the editor is set up, the signed-in user and server
 * are shown, and the selected questions are fetched or reused. The first question is then shown,
 * and FillWithQuestionData fills the labels and the editor. Every navigation or save first copies
 * the editor text into SelectedData.Questions.Current.Script, so the question list holds the
 * edits. _goNext and CommObject decide whether closing the window logs the user out. Saving to the
 * live or mirror database requires a password check against the repository.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Indentation.CSharp;
using log4net.Util;
using Microsoft.VisualBasic;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Entities.WebApiResponse;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.BusinessLogic.VTool;
using RALBETO.Client.ObviVan.Editor;
using RALBETO.Client.ObviVan.Presentation;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;
using ICSharpCode.AvalonEdit.Indentation;

namespace RALBETO.Client.ObviVan.PresentationVt
{
    /// <summary>
    /// Interaction logic for CodeEditor.xaml
    /// </summary>
    public partial class CodeEditor
    {
        /// <summary>
        /// Static, so every CodeEditor shares one list; InitCompletionWords replaces it each time
        /// an instance is built, and rtbSourceCode_TextArea_TextEntered reads it each time a
        /// completion window opens.
        /// </summary>
        private static List<string> _completionWordsCollection;
        /// <summary>
        /// Stands for "no script". FillWithQuestionData writes it into the editor for an empty
        /// script, and GetRtbSourceCode turns it back into an empty string so it is never saved.
        /// </summary>
        private const string ScriptPlaceholder = "* * * * * * * * * * * *";
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(Login));
        /// <summary>
        /// Null when the parameterless constructor is used; VToolContext then falls back to the
        /// factory.
        /// </summary>
        private readonly IValidationToolRespository _vToolContext;
        /// <summary>
        /// Non-null only while a completion popup is open; the Closed handler resets it, and
        /// TextEntering uses it to commit the selected word.
        /// </summary>
        private CompletionWindow _completionWindow;
        /// <summary>
        /// Installed only while _foldingStrategy is non-null, and uninstalled and cleared when the
        /// strategy becomes null.
        /// </summary>
        private FoldingManager _foldingManager;
        /// <summary>
        /// When false, Loaded starts the test right away. The value is also passed to
        /// ConfirmTestVt. Loaded overwrites the constructor's value with
        /// CommObject.StopAtCodeEditor.
        /// </summary>
        private bool _stopHere;
        /// <summary>
        /// Set to true just before this window closes itself to move on to another window, so
        /// CodeEditor_Closing does not treat the close as a logout.
        /// </summary>
        private bool _goNext;
        /// <summary>
        /// Decides which instructions page LoadInstructions opens: ProjectV2 uses the per-test
        /// project page, and any other value uses the per-question page.
        /// </summary>
        private ETestRunType _testType;
        /// <summary>
        /// Typed as object because it holds a BraceFoldingStrategy, an XmlFoldingStrategy or null;
        /// UpdateFoldings checks the runtime type before calling it.
        /// </summary>
        private object _foldingStrategy;

        #region -- Constructors --
        public CodeEditor()
        {
            // The resource manager is registered and the locale is switched before
            // InitializeComponent builds the controls from XAML.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager);
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);

            InitializeComponent();

            // Shows the parent culture's own name; for example, a culture of "es-MX" has parent
            // "es", whose NativeName is "español".
            LanguageText.Text = ClientSettings.Instance.Culture.Parent.NativeName;
            LanguageText.ToolTip = ClientSettings.Instance.Culture.Parent.NativeName;

            //  Can be used in SourceCodeEditor methods to provide completion words
            InitCompletionWords();

            #region >> FindReplaceDecorator properties & behaviors

            // The decorator works on SourceCodeEditor and is owned by this window. Adding its
            // three bindings to the window's CommandBindings lets find, find-next and replace
            // commands raised in the window reach it.
            FindDecorator = new FindReplaceDecorator
            {
                CurrentEditor = SourceCodeEditor,
                OwnerWindow = this
            };
            CommandBindings.Add(FindDecorator.FindBinding);
            CommandBindings.Add(FindDecorator.FindNextBinding);
            CommandBindings.Add(FindDecorator.ReplaceBinding);

            #endregion

            // Default for the parameterless path; the other constructor replaces it after this one
            // finishes.
            _testType = ETestRunType.Live;

        }

        /// <summary>
        /// Chains to the parameterless constructor, so the resources, controls, completion words
        /// and find bindings exist before these three fields are set. Every argument is optional,
        /// so new CodeEditor(null) behaves like the parameterless constructor.
        /// </summary>
        public CodeEditor(
            IValidationToolRespository repository = null,
            bool stopAtCodeEditor = true,
            ETestRunType selectedTestRunType = ETestRunType.Live)
            : this()
        {
            this._vToolContext = repository;
            this._stopHere = stopAtCodeEditor;
            this._testType = selectedTestRunType;
        }
        #endregion

        #region -- Public Properties --

        public IValidationToolRespository VToolContext
        {
            // Without an injected repository, each read calls the factory with the proxy from
            // CommObject and does not store the result. Every read therefore needs CommObject to
            // be non-null.
            get { return _vToolContext ?? RepositoryFactory.Instance.CreateValidationToolRepository(CommObject.UserProxyDataHandler.Proxy); }
        }

        public string CompilationErrors { get; set; }

        public FindReplaceDecorator FindDecorator { get; private set; }

        private Uri UriInstructions
        {
            // Builds the per-question help URL from the base address, the help flag, the current
            // question id and the language prefix. For example, DisplayHelp 1, question 57 and
            // prefix "en" give "<base>?hlp=1&qid=57&pfx=en". It needs
            // SelectedData.Questions.Current to be set.
            get { return new Uri(string.Format("{0}?hlp={1}&qid={2}&pfx={3}", ClientUri.Instance.UriVToolGetInstructions, DisplayHelp, SelectedData.Questions.Current.Id, SelectedData.LanguageValue.Prefix)); }
        }

        private Uri UriProjectInstructions
        {
            // The base format string comes from ClientUri. Placeholder {0} receives the test id
            // and {1} the language prefix.
            get { return new Uri(string.Format(ClientUri.Instance.UriProjectInstructionsV2VTool, SelectedData.TestValue.Id, SelectedData.LanguageValue.Prefix)); }
        }

        /// <summary>
        /// Always 0 or 1. The help checkbox sets it, and Loaded resets it to 0; UriInstructions
        /// sends it as the hlp value.
        /// </summary>
        private short DisplayHelp { get; set; }
        #endregion

        #region -- Commands --
        /// <summary>
        /// Each of the four navigation handlers saves first, so edits to the current question are
        /// kept when moving away. A blank or placeholder editor leaves the stored script as it was.
        /// </summary>
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            SaveSourceCode();
            MoveFirst();
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            SaveSourceCode();
            MoveLast();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            SaveSourceCode();
            MoveNext();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            SaveSourceCode();
            MovePrevious();
        }

        private void btnQuestions_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so that CodeEditor_Closing does not log the user out. The new
            // window receives the same SelectedData, user and CommObject, so question edits carry
            // over.
            _goNext = true;

            var window = new VToolQuestionsSelection(VToolContext)
            {
                SelectedData = SelectedData,
                UserSigned = UserSigned,
                CommObject = CommObject
            };
            window.Show();

            Close();
        }

        private void StartTest_OnClick(object sender, RoutedEventArgs e)
        {
            // The source is saved before the test is built, so the trial run uses the script in
            // the editor. GoToConfirmation closes this window only after the confirmation page is
            // shown.
            _goNext = true;
            SaveSourceCode();

            GoToConfirmation();
        }

        private async void btnSaveLive_Click(object sender, RoutedEventArgs e)
        {
            // A plain substring test: any "MsgBox(" in the text blocks the live save, including
            // one inside a comment or a string literal. The mirror save has no such check.
            if (SourceCodeEditor.Text.Contains("MsgBox("))
            {
                MessageBox.Show("Please. Delete all of the message boxes in the script before publishing!");
                return;
            }

            var promptWindow = new PromptWnd
            {
                WindowTitle = "ObviVan Save Authorization Check",
                ButtonText = "Authenticate",
                MessageText = "Enter Password",
                MessageText2 = "Comment",
                Owner = this
            };

            // A dialog closed without confirming returns null or false, and GetValueOrDefault
            // turns both into false, so nothing is saved.
            if (!promptWindow.ShowDialog().GetValueOrDefault()) return;

            var password = promptWindow.ResultText;
            var comment = promptWindow.ResultText2;
            // The password is checked by the repository before anything is written. SaveLive then
            // still asks for a Yes/No confirmation.
            if (!await VToolContext.ValidateCanUpdateScripts(password))
            {
                DialogFactory.CreateErrorDialog("Sorry, but you do not have the required authorization to save scripts to the database.\n Please contact the ObviVan dev's for help.", "1004").ShowDialog();
                return;
            }

            SaveLive(comment);
        }

        /// <summary>
        /// Same password and comment flow as the live save, ending in SaveMirror, but without the
        /// MsgBox check.
        /// </summary>
        private async void btnSaveMirror_Click(object sender, RoutedEventArgs e)
        {
            var promptWindow = new PromptWnd
            {
                WindowTitle = "ObviVan Save Authorization Check",
                ButtonText = "Authenticate",
                MessageText = "Enter Password",
                MessageText2 = "Comment",
                Owner = this
            };

            if (!promptWindow.ShowDialog().GetValueOrDefault()) return;

            var password = promptWindow.ResultText;
            var comment = promptWindow.ResultText2;
            if (!await VToolContext.ValidateCanUpdateScripts(password))
            {
                DialogFactory.CreateErrorDialog("Sorry, but you do not have the required authorization to save scripts to the database.\n Please contact the ObviVan dev's for help.", "1004").ShowDialog();
                return;
            }

            SaveMirror(comment);
        }

        private void chkDisplayHelp_Click(object sender, RoutedEventArgs e)
        {
            var display = ((CheckBox)sender).IsChecked ?? false;
            Instructions.Visibility = display ? Visibility.Visible : Visibility.Collapsed;
            // DisplayHelp is set before navigating so that UriInstructions carries the new hlp
            // value.
            DisplayHelp = display ? (short)1 : (short)0;

            InstructionsBrowser.Navigate(UriInstructions);
            // LoadInstructions navigates again. For a ProjectV2 test this replaces the page just
            // requested with the project instructions; otherwise the same per-question URL is
            // loaded a second time.
            LoadInstructions();
        }

        /// <summary>
        /// Wraps the editor text as the body of a VB method, compiles it in memory against the
        /// Office assemblies for the selected product and version, and lists any compiler errors.
        /// Nothing is run; only the compile result is used.
        /// </summary>
        private void CmdCheckErrors_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var version = SelectedData.CategoryValue.Version;
                // The Office application is chosen from the product name, and both it and the
                // category version pick the Office references and the field added to the generated
                // class.
                var eapp = MsOfficeHelper.Instance.DetermineEapp(SelectedData.ProductValue.Name);

                // This provider compiles the source; the second VBCodeProvider below only turns
                // the CodeDOM tree into VB text.
                var objCodeProvider = new Microsoft.VisualBasic.VBCodeProvider();

                // In-memory output means no assembly file is written; only the CompilerResults are
                // read.
                var refParameters = new CompilerParameters { GenerateInMemory = true };

                refParameters.ReferencedAssemblies.Add("System.dll");
                refParameters.ReferencedAssemblies.Add("System.Xml.dll");
                refParameters.ReferencedAssemblies.Add("System.Drawing.dll");
                refParameters.ReferencedAssemblies.Add("Microsoft.VisualBasic.dll");
                refParameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
                MsOfficeHelper.Instance.AddOfficeAssemblies(ref refParameters, eapp, version);

                var codeNamespace = new CodeNamespace("ErrorCheckNamespace");

                string fieldname, fieldtype, assemblyNspace;
                // Of the three outputs, only the namespace, added as an import, and the field
                // type, added to the class, are used here; fieldname is not read.
                MsOfficeHelper.Instance.DetermineOfficeAppDynamicFieldAndNamespace(eapp, out fieldname, out assemblyNspace, out fieldtype);

                codeNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.VisualBasic"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("System"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("System.Diagnostics"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("System.Text"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("System.IO"));
                // The imports are written into the generated VB text, so the user's script can use
                // these namespaces without qualifying names.
                codeNamespace.Imports.Add(new CodeNamespaceImport("System.Environment"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("System.Xml"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("System.Windows.Forms"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.Office.Core"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.Win32"));
                codeNamespace.Imports.Add(new CodeNamespaceImport(assemblyNspace));

                var declaration = new CodeTypeDeclaration("ErrorCheckClass");
                codeNamespace.Types.Add(declaration);

                // Gives the generated class the Office application field whose type was chosen
                // above, so the script body can refer to it.
                MsOfficeHelper.Instance.AddOfficeAppFieldToDynamicClass(fieldtype, ref declaration);

                var compileFunction = new CodeMemberMethod
                {
                    Name = "ErrorCheck",
                    Attributes = MemberAttributes.Public,
                    ReturnType = new CodeTypeReference("Object")
                };
                // The parameter's type and name strings go into the generated VB signature as
                // text. The argument array's layout is the one listed in the templates tooltip
                // built by FillWithQuestionData.
                compileFunction.Parameters.Add(new CodeParameterDeclarationExpression("Object()", "ParamArray Parameters"));
                // A snippet is emitted verbatim, so the whole editor text becomes the statements
                // of ErrorCheck. Any syntax error in it shows up as a compiler error rather than a
                // CodeDOM error.
                compileFunction.Statements.Add(new CodeSnippetExpression(SourceCodeEditor.Text));

                declaration.Members.Add(compileFunction);


                var provider = new VBCodeProvider();
                // Three-space indentation for the generated text; "".PadLeft(3) yields three
                // spaces.
                var options = new CodeGeneratorOptions() { IndentString = "".PadLeft(3) };
                var source = new StringBuilder();
                var writer = new StringWriter(source);
                provider.GenerateCodeFromNamespace(codeNamespace, writer, options);


                // Compiles the single generated source string with the references gathered above.
                var compilerResults = objCodeProvider.CompileAssemblyFromSource(refParameters, new[] { source.ToString() });

                var sbResults = new StringBuilder();

                foreach (CompilerError error in compilerResults.Errors)
                {
                    sbResults.Append($"Line: {error.Line - 29}\n    ErrorNumber: {error.ErrorNumber}\n    Error Text: {error.ErrorText}\n    IsWarning: {error.IsWarning}\n");
                }

                // Zero errors and an error list with blank text both show "No Errors", with
                // different codes. Otherwise the list is shown with Show rather than ShowDialog,
                // so the editor stays usable while the errors are visible.
                if (compilerResults.Errors.Count == 0)
                {
                    DialogFactory.CreateErrorDialog("No Errors", "CED:0001-0", false).ShowDialog();
                }
                else if (sbResults.ToString().IsBlank())
                {
                    DialogFactory.CreateErrorDialog("No Errors", "CED:0001-1", false).ShowDialog();
                }
                else
                {
                    DialogFactory.CreateErrorDialog("Uh Oh. Better get to fixin these. Oh if you don't know what these are click the icon in the title bar.", sbResults, "CED:0001-2").Show();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or compiling the source, such as an unknown Office
                // product or version, lands here and is logged before being shown.
                _logger.ErrorExt("CmdCheckErrors_OnClick", ex);
                DialogFactory.CreateErrorDialog("Exceptions occured while trying to compile source. Go talk to Sam cuz something bad happened", ex, "CED:0001-2", true).Show();
            }
        }

        private void CmdSearch_OnClick(object sender, RoutedEventArgs e)
        {
            FindDecorator.ShowFind();
        }
        #endregion

        private void CodeEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close not started by navigating to questions or a test run counts as a logout,
            // unless the user has already been logged out.
            if (!_goNext && CommObject != null) GoToLogout();
        }

        private void CodeEditor_Loaded(object sender, RoutedEventArgs e)
        {
            //  Set the stopAtCodeEditor for navigating to either confirmation or just close. A run
            //  without stopping (Take Test) is used once: later editors stop again.
            _stopHere = CommObject.StopAtCodeEditor;
            CommObject.StopAtCodeEditor = true;

            //  Now we can navigate backward
            CommObject.AllowGoBackward = true;
            CommObject.CanGoBackward = true;

            // Editor setup comes before the questions are bound, so the first script is loaded
            // into an editor whose text handlers are already attached.
            InitializeEditor();
            BindUser();
            // Runs before the user check below. It only sets text and returns early when
            // CommObject is null, so it still works after a logout.
            SwitchServer();
            DisplayHelp = 0;
            // Without a signed-in user BindUser has logged out, so no questions are loaded.
            if (UserSigned == null) return;
            BindQuestions();

            // With _stopHere false, the window goes straight to the test run as if Start Test were
            // clicked; that handler does not read its arguments, so null is passed for them.
            if (!_stopHere) StartTest_OnClick(this, null);

        }

        /// <summary>
        /// Chooses folding and indentation from the name of the editor's current highlighting. XML
        /// gets XML folding with default indentation; C#, C++, PHP and Java get brace folding with
        /// C# indentation; any other name, or no highlighting, gets no folding. The folding manager
        /// is then installed or removed to match.
        /// </summary>
        private void HighlightingComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SourceCodeEditor.SyntaxHighlighting == null)
            {
                _foldingStrategy = null;
            }
            else switch (SourceCodeEditor.SyntaxHighlighting.Name)
                {
                    case "XML":
                        _foldingStrategy = new XmlFoldingStrategy();
                        SourceCodeEditor.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
                        break;
                    case "C#":
                    case "C++":
                    case "PHP":
                    case "Java":
                        SourceCodeEditor.TextArea.IndentationStrategy = new CSharpIndentationStrategy(SourceCodeEditor.Options);
                        _foldingStrategy = new BraceFoldingStrategy();
                        break;
                    default:
                        SourceCodeEditor.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
                        _foldingStrategy = null;
                        break;
                }
            if (_foldingStrategy != null)
            {
                // The manager is installed once and reused across highlighting changes while a
                // strategy stays set.
                if (_foldingManager == null)
                    _foldingManager = FoldingManager.Install(SourceCodeEditor.TextArea);
                UpdateFoldings();
            }
            else
            {
                if (_foldingManager != null)
                {
                    // Removing the manager when no strategy applies also removes any existing
                    // folds from the text area.
                    FoldingManager.Uninstall(_foldingManager);
                    _foldingManager = null;
                }
            }
        }

        private void rtbSourceCode_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // Every "." opens a fresh popup holding all the completion words, whatever comes
            // before the dot.
            if (e.Text == ".")
            {
                _completionWindow = new CompletionWindow(SourceCodeEditor.TextArea);
                IList<ICompletionData> data = _completionWindow.CompletionList.CompletionData;

                _completionWordsCollection.ForEach(str => data.Add(new ObviVanCompletionData(str)));

                _completionWindow.Show();
                // Resetting the field on close stops TextEntering from forwarding keys to a closed
                // popup.
                _completionWindow.Closed += delegate
                {
                    _completionWindow = null;
                };
            }
        }

        private void rtbSourceCode_TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0 && _completionWindow != null)
            {
                // Letters and digits keep filtering the list. Any other first character, such as
                // "(" or a space, first inserts the selected word, and the typed character then
                // follows it.
                if (!char.IsLetterOrDigit(e.Text[0]))
                {
                    // Whenever a non-letter is typed while the completion window is open,
                    // insert the currently selected element.
                    _completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }

        private void HelpCmd_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the help address through the shell and minimizes this window so the help stays
            // in front.
            Process.Start(new ProcessStartInfo(ClientUri.Instance.UriHelp));
            WindowState = WindowState.Minimized;
        }

        #region -- Protected Methods --
        protected void SwitchServer()
        {
            // The version text is set before the CommObject check, so it appears even after a
            // logout.
            VersionText.Text = @"ObviVan RALBETO Validation Tool v." + ClientSettings.Instance.ShortVersion;
            VersionText.ToolTip = @"ObviVan RALBETO Validation Tool v." + ClientSettings.Instance.ShortVersion;

            if (CommObject == null) return;

            // Live shows an empty server label and leaves its tooltip untouched, Mirror shows
            // "MIRROR", and any other server value is flagged as invalid.
            switch (CommObject.Server)
            {
                case EClientServer.Live:
                    ServerText.Text = "";
                    break;

                case EClientServer.Mirror:
                    ServerText.Text = "MIRROR";
                    ServerText.ToolTip = "MIRROR";
                    break;

                default:
                    ServerText.Text = "INVALID SERVER";
                    ServerText.ToolTip = "INVALID SERVER";
                    break;
            }
        }
        #endregion

        #region -- Private Methods --
        /// <summary>
        /// Reads the selected questions from the database and binds them to the
        /// current question list.
        /// </summary>
        private async void BindQuestions()
        {
            // UserSigned must be set here; Loaded returns before calling this method when BindUser
            // found no user. Users who cannot update never see the save buttons.
            if (!UserSigned.CanUpdate)
            {
                SaveLiveCmd.Visibility = Visibility.Hidden;
                SaveMirrorCmd.Visibility = Visibility.Hidden;
            }

            try
            {
                // Returns before anything is shown, but after the save buttons have been hidden.
                if (SelectedData == null)
                {
                    return;
                }

                FillWithGeneralData();



                // Questions kept from an earlier window are reused as they are, with their edited
                // scripts; they are fetched only when the list is missing or empty.
                if (SelectedData.Questions == null || SelectedData.Questions.Count == 0)
                {
                    var questions = new NavigableList<IQuestion>();
                    var languageId = (short)SelectedData.LanguageValue.Id;

                    var tasks = new List<Task<QuestionItem>>();
                    // One request is started for each id before any is awaited, so the fetches run
                    // side by side. Task.WhenAll returns the results in the same order as
                    // QuestionIds.
                    SelectedData.QuestionIds.ForEach(t => tasks.Add(VToolContext.GetQuestionInfoAsync(t, languageId)));

                    var questionItems = await Task.WhenAll(tasks);

                    // Each word list is copied into a new List. If any single fetch fails, WhenAll
                    // throws and the catch block runs, so SelectedData.Questions is left unset.
                    questions.AddRange(questionItems.Select(question => new Question
                    {
                        Id = question.Id,
                        Name = question.Name,
                        Version = question.Version,
                        BlueWords = question.BlueWords.ToList(),
                        OrangeWords = question.OrangeWords.ToList(),
                        RedWords = question.RedWords.ToList(),
                        Templates = question.Templates.ToList(),
                        Script = question.Script
                    }));

                    SelectedData.Questions = questions;
                }
                // Shows the first question, for both freshly fetched and reused lists.
                MoveFirst();
            }
            catch (Exception ex)
            {
                _logger.Error("Editor.BindQuestions()", ex);
                DialogFactory.CreateErrorDialog("Editor.BindQuestions()", ex, "7632").ShowDialog();
            }
        }

        /// <summary>
        /// Checks if the UserSigned exists and binds user info to the labels
        /// </summary>
        private void BindUser()
        {
            if (UserSigned != null)
            {
                UserNameText.Text = UserSigned.Firstname + " " + UserSigned.Lastname;
            }
            else
            {
                // After the message, GoToLogout opens the login window and clears UserSigned,
                // which makes Loaded stop before binding questions.
                MessageBox.Show("No user signed", "ObviVan RALBETO", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                GoToLogout();
            }
        }

        /// <summary>
        /// Gets a string array and convert them to an only string separated by commas
        /// </summary>
        /// <param name="list">Array of string</param>
        /// <param name="type">Kind of words, used for the text shown when nothing was found</param>
        /// <returns>A string separated by commas</returns>
        private string ConvertTextListToString(string[] list, EWords type)
        {
            var stringToReturn = string.Empty;
            short i = 0;

            // Joins the items with a bare comma; for example, ["a","b","c"] gives "a,b,c". The
            // first item is taken as it is, so ["", "b"] gives ",b".
            foreach (var item in list)
            {
                if (i == 0)
                {
                    stringToReturn = item;
                }
                else
                {
                    stringToReturn = stringToReturn + "," + item;
                }

                i++;
            }

            // A list that joins to an empty string, such as an empty array or a single empty item,
            // is replaced by the fallback text for its word type.
            if (string.IsNullOrEmpty(stringToReturn))
            {
                switch (type)
                {
                    case EWords.Template:
                        stringToReturn = "NO TEMPLATES WERE DETECTED";
                        break;
                    case EWords.Blue:
                        stringToReturn = "NO BLUE WORDS WERE DETECTED";
                        break;
                    case EWords.Orange:
                        stringToReturn = "NO ORANGE WORDS WERE DETECTED";
                        break;
                    case EWords.Red:
                        stringToReturn = "NO Red WORDS WERE DETECTED";
                        break;
                    default:
                        stringToReturn = "NOTHING WERE DETECTED";
                        break;
                }
            }

            return stringToReturn;
        }

        /// <summary>
        /// Each label shows the selected value's name in upper case, or "NOTHING SELECTED" when
        /// that value is null.
        /// </summary>
        private void FillWithGeneralData()
        {
            CategoryText.Content = (SelectedData.CategoryValue != null) ? SelectedData.CategoryValue.Name.ToUpper() : "NOTHING SELECTED";

            ProductText.Content = (SelectedData.ProductValue != null) ? SelectedData.ProductValue.Name.ToUpper() : "NOTHING SELECTED";

            LanguageValueLabel.Content = (SelectedData.LanguageValue != null) ? SelectedData.LanguageValue.Name.ToUpper() : "NOTHING SELECTED";

            // Only Training and Testing get a label; any other mode, including Mixed, shows
            // "NOTHING SELECTED".
            if ((SelectedData.Mode == (short)ETestMode.Training) | (SelectedData.Mode == (short)ETestMode.Testing))
            {
                ModeText.Content = (SelectedData.Mode == (short)ETestMode.Training) ? "TRAINING" : "TESTING";
            }
            else
            {
                ModeText.Content = "NOTHING SELECTED";
            }

            if (SelectedData.TestValue != null)
            {
                TestText.Content = SelectedData.TestValue.Name.ToUpper();
                // When a test is selected, its TemplateFolder is read and upper-cased, so it must
                // be non-null.
                FolderText.Content = SelectedData.TestValue.TemplateFolder.ToUpper();
            }
            else
            {
                TestText.Content = "NOTHING SELECTED";
                FolderText.Content = "NOTHING SELECTED";
            }

        }

        private void FillWithQuestionData(IQuestion data)
        {
            // A null question leaves the whole display unchanged.
            if (data == null) { return; }

            // Every word list and the template list are read with ToArray here, so they must be
            // non-null even though later steps test for null. The copy is used only to read the
            // red-word count.
            var current = new QuestionItem(data.Id, data.Name, data.Script, data.Templates.ToArray(), data.OrangeWords.ToArray(), data.BlueWords.ToArray(), data.Version)
            {
                RedWords = data.RedWords.ToArray()
            };

            LoadInstructions();

            // Setting IsChecked in code raises no Click event, so chkDisplayHelp_Click does not
            // run and DisplayHelp keeps its value.
            DisplayHelpCheckB.IsChecked = false;

            // The labels read SelectedData.Questions.Current rather than data; every caller passes
            // Current, so both refer to the same question.
            IdText.Content = SelectedData.Questions.Current.Id;

            // The question title turns DodgerBlue when the question has red words, and black
            // otherwise.
            QuestionText.Foreground = (current.RedWords.Length > 0) ? new SolidColorBrush(Colors.DodgerBlue) : new SolidColorBrush(Colors.Black);
            QuestionText.Content = SelectedData.Questions.Current.Name.ToUpper();

            if (data.Templates != null && data.Templates.Count > 0)
            {
                TemplatesText.Content = ConvertTextListToString(data.Templates.ToArray(), EWords.Template);

                // The tooltip lists the layout of the parameter array a script receives, for
                // project tests and for concurrent tests. In the format items, a positive width
                // right-aligns and a negative one left-aligns; for example, {1,-22} pads
                // "Boolean:" to 22 characters.
                var sb = new StringBuilder("The CompilerParameters Array --------------------------\n");

                sb.AppendLine("For Project Tests");
                sb.AppendLine(string.Format("{0,-17}  =>  {1,-20}  {2,-60}", "Index ", "Cast To Type", "Description"));
                sb.AppendLine(string.Format("{0,-16}  =>  {1,-20}  {2,-60}", "----------------", "--------------------", "---------------------------"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-22}  {2,-30}", "parameters(0)", "Boolean:", "Run Precode or Postcode"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-23}  {2,-30}", "parameters(1)", "List(Of String):", "Templates Array"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-24}  {2,-30}", "parameters(2)", "String:", "Saved Project Path"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(3)", "List(Of String):", "OrangeWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(4)", "List(Of String):", "BlueWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(5)", "List(Of String):", "RedWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(6)", "List(Of String):", "GreenWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(7)", "List(Of String):", "PurpleWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(8)", "List(Of String):", "YellowWords"));

                sb.AppendLine("For Concurrent Tests");
                sb.AppendLine(string.Format("{0,-17}  =>  {1,-20}  {2,-60}", "Index ", "Cast To Type", "Description"));
                sb.AppendLine(string.Format("{0,-16}  =>  {1,-20}  {2,-60}", "----------------", "--------------------", "---------------------------"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-22}  {2,-30}", "parameters(0)", "Boolean:", "Run Precode or Postcode"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-23}  {2,-30}", "parameters(1)", "List(Of String):", "Sample Files Array"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-24}  {2,-30}", "parameters(2)", "List(Of String):", "OrangeWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(3)", "List(Of String):", "BlueWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(4)", "List(Of String):", "RedWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(5)", "List(Of String):", "GreenWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(6)", "List(Of String):", "PurpleWords"));
                sb.AppendLine(string.Format("{0,13}  =>  {1,-21}  {2,-30}", "parameters(7)", "List(Of String):", "YellowWords"));

                TemplatesText.ToolTip = sb.ToString();
            }
            else
            {
                TemplatesText.Content = "* * * * * * * * * * * *";
            }

            if (data.BlueWords != null && data.BlueWords.Count > 0)
            {
                // The joined list is used as both the label text and its tooltip.
                BlueWordsText.Content = ConvertTextListToString(data.BlueWords.ToArray(), EWords.Blue);
                BlueWordsText.ToolTip = ConvertTextListToString(data.BlueWords.ToArray(), EWords.Blue);
            }
            else
            {
                BlueWordsText.Content = "* * * * * * * * * * * *";
            }

            if (data.OrangeWords != null && data.OrangeWords.Count > 0)
            {
                OrangeWordsText.Content = ConvertTextListToString(data.OrangeWords.ToArray(), EWords.Orange);
                OrangeWordsText.ToolTip = ConvertTextListToString(data.OrangeWords.ToArray(), EWords.Orange);
            }
            else
            {
                OrangeWordsText.Content = "* * * * * * * * * * * *";
            }

            if (data.RedWords != null && data.RedWords.Count > 0)
            {
                RedWordsText.Text = ConvertTextListToString(data.RedWords.ToArray(), EWords.Red);

                // The red-word tooltip puts each word on its own line after the header, instead of
                // the comma list shown in the label.
                var sb = new StringBuilder("Red Words --------------");
                data.RedWords.ToList().ForEach(rw => sb.AppendLine(rw));

                RedWordsText.ToolTip = sb.ToString();
            }
            else
            {
                RedWordsText.Text = "* * * * * * * * * * * *";
            }


            // Users who cannot update see this question's script in a read-only editor.
            if (!string.IsNullOrEmpty(SelectedData.Questions.Current.Script))
            {
                if (UserSigned.CanUpdate)
                {
                    SourceCodeEditor.Text = SelectedData.Questions.Current.Script;
                }
                else
                {
                    SourceCodeEditor.Text = SelectedData.Questions.Current.Script;
                    SourceCodeEditor.IsReadOnly = true;
                }
            }
            else
            {
                // An empty script shows a placeholder of asterisks, which GetRtbSourceCode reads
                // as empty.
                SourceCodeEditor.Text = ScriptPlaceholder;
            }
        }

        private string GetRtbSourceCode()
        {
            // Trimming means whitespace-only text counts as empty for the save checks; so does the
            // empty-script placeholder, which is never stored or saved as a script.
            var sourceCode = SourceCodeEditor.Text.Trim();
            return sourceCode == ScriptPlaceholder ? string.Empty : sourceCode;
        }


        private async Task<Test> GetValidationTestData()
        {
            // Stays Error unless the type code is 1, 2, 4 or 6.
            var testRunType = ETestRunType.Error;

            try
            {

                var testXml = await VToolContext.RunTest(SelectedData.TestValue.Id, SelectedData.LanguageValue.Prefix);

                if (testXml != null)
                {
                    var testElement = testXml.Element("test");

                    if (testElement != null)
                    {
                        // Every attribute is read with .Value, so a data element without one of
                        // them throws a NullReferenceException, and long.Parse throws on a
                        // non-numeric version. Only the first data element is used.
                        var data =
                            testElement.Elements("data")
                                .Select(
                                    item =>
                                    new
                                    {
                                        TestName = item.Attribute("testName").Value,
                                        Product = item.Attribute("product").Value,
                                        Category = item.Attribute("category").Value,
                                        Version = long.Parse(item.Attribute("version").Value),
                                        Folder = item.Attribute("folder").Value,
                                        Type = item.Attribute("type").Value,
                                        Status = Convert.ToInt16(item.Attribute("status").Value),
                                        Mode = item.Attribute("mode").Value,
                                        MinScore = item.Attribute("minScore").Value,
                                        Questions = item.Attribute("questions").Value,
                                        Current = item.Attribute("current").Value,
                                        hrs = item.Attribute("hrs").Value,
                                        min = item.Attribute("min").Value,
                                        sec = item.Attribute("sec").Value
                                    })
                                .ToList()
                                .FirstOrDefault();

                        if (data != null)
                        {
                            // Hours, minutes and seconds are converted separately; Convert.ToInt32
                            // throws on non-numeric text.
                            var time = new TestTime(
                                Convert.ToInt32(data.hrs), Convert.ToInt32(data.min), Convert.ToInt32(data.sec));

                            var minScore = Convert.ToInt64(data.MinScore);
                            TypeTest type;

                            switch (data.Type)
                            {
                                case "1":
                                    type = new TypeTest(1, "Live environment");
                                    testRunType = ETestRunType.Live;
                                    break;

                                case "2":
                                    type = new TypeTest(2, "Simulation environment");
                                    testRunType = ETestRunType.Simulation;
                                    break;

                                case "4":
                                    type = new TypeTest(4, "Project environment");
                                    testRunType = ETestRunType.Project;
                                    break;
                                case "6":
                                    type = new TypeTest(6, "Project V2 environment");
                                    testRunType = ETestRunType.ProjectV2;
                                    break;

                                // Any other type code gives a Mixed environment with id 3, and
                                // testRunType stays Error.
                                default:
                                    type = new TypeTest(3, "Mixed environment");
                                    break;
                            }

                            ETestMode mode;

                            switch (data.Mode)
                            {
                                case "1":
                                    mode = ETestMode.Training;
                                    break;

                                case "2":
                                    mode = ETestMode.Testing;
                                    break;

                                // Mode "1" is Training and "2" is Testing; any other value,
                                // including a missing-meaning empty string, becomes Mixed.
                                default:
                                    mode = ETestMode.Mixed;
                                    break;
                            }

                            var selectedTest = new Test
                            {
                                NaviMode = ENavigationMode.Sequential,
                                Id = SelectedData.TestValue.Id,
                                Name = data.TestName,
                                StrProducts = data.Product,
                                Category = data.Category,
                                Version = data.Version,
                                Folder = data.Folder,
                                Type = type,
                                TestRunType = testRunType,
                                Mode = mode,
                                MinScore = minScore,
                                StrMinScore = string.Format("{0} pts.", minScore),
                                RemainingTime = time,
                                NumberOfQuestions = Convert.ToInt32(data.Questions)
                            };

                            #region -- OUTLOOK ONLY --
                            // Only tests whose product is Outlook, compared case-insensitively,
                            // read the sampleDocs element under test/data. Failures there are only
                            // logged, and the test is still returned without the documents.
                            if (selectedTest.StrProducts.ToLower() == "outlook")
                            {
                                try
                                {
                                    var root = testXml.Element("test");
                                    if (root != null && testElement.HasElements)
                                    {
                                        var rootData = root.Element("data");
                                        if (rootData != null && rootData.HasElements)
                                        {
                                            var sampleDocs = rootData.Element("sampleDocs");
                                            if (sampleDocs != null && sampleDocs.HasElements)
                                            {
                                                selectedTest.AddOutlookDocs(sampleDocs);
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    _logger.ErrorExt("GetValidationTestData", exc);
                                }
                            }
                            #endregion

                            return selectedTest;
                        }
                        else
                        {
                            // Reached when the test element has no data child.
                            _logger.ErrorExt("ERROR LDR0010! - GetValidationTestData");
                            DialogFactory.CreateErrorDialog("The RunTest service did not return valid test data", "ERROR LDR0010!").ShowDialog();
                            return null;
                        }
                    }
                    else
                    {
                        _logger.ErrorExt("LDR0004! - GetValidationTestData");
                        DialogFactory.CreateErrorDialog("The RunTest service returned null", "LDR0004!").ShowDialog();
                        return null;
                    }
                }

                // Reached only when the service returned no XML at all.
                MessageBox.Show("ERROR LDR0003!");
                return null;

            }
            catch (Exception ex)
            {
                _logger.ErrorExt("GetValidationTestData", ex);
                // The exception is logged here and rethrown; GoToConfirmation catches it and stays
                // in the editor without any further message.
                throw;
            }

        }

        /// <summary>
        /// Builds the test, checks the local Office setup for it, opens a RootWindow showing the
        /// confirmation page, asks the test's compiler object to close Office dialogs and the
        /// Office application, and then closes this window. Any failure before the RootWindow opens
        /// leaves the editor open.
        /// </summary>
        private async void GoToConfirmation()
        {
            EioErrorType errType;

            Test test;
            try
            {
                test = await GetValidationTestData();
            }
            catch (Exception)
            {

                return;
            }

            if (test == null) return;

            // Check here for correct registry settings for Word
            if (!MsOfficeHelper.Instance.VerifyTest(test.TestRunType, SelectedData.ProductValue.Name, test.Version,
                                                    test.Folder, out errType, SelectedData.LanguageValue.Prefix))
            {
                DialogFactory.CreateErrorDialog(errType, "0000").ShowDialog();

                return;
            }

            // Marked as a new trial test with no user test attached, and sharing the editor's
            // selection, user and CommObject.
            var rootWindow = new RootWindow
            {
                IsTrialTest = true,
                SelectedData = SelectedData,
                UserSigned = UserSigned,
                UserTest = null,
                Test = test,
                IsNewTest = true,
                CommObject = CommObject
            };

            rootWindow.Show();

            // The repository and the stop flag are handed to the confirmation page.
            var confirmationPage = new ConfirmTestVt(VToolContext, _stopHere);
            rootWindow.RootFrame.Navigate(confirmationPage);

            if (test.CodeCompiler != null)
            {
                // The two close calls are wrapped separately, so a failure closing the dialogs
                // still lets the application-close attempt run.
                try
                {
                    await test.CodeCompiler.CallDynamicCloseDialogsMethodAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogE("QTR:0097-0  Failed attempt to close office dialogs. Office Interop failure.", ex);
                    DialogFactory.CreateErrorDialog("Failed attempt to close office dialogs. Office Interop failure.", ex, "QTR:0097-0").Show();
                }
                try
                {
                    await test.CodeCompiler.CallDynamicCloseAppMethodAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogE("QTR:0097-1  Failed attempt to close office. Office Interop failure.", ex);
                    DialogFactory.CreateErrorDialog("Failed attempt to close office. Office Interop failure.", ex, "QTR:0097-1").ShowDialog();
                }

            }

            // StartTest_OnClick has already set _goNext, so this close does not log the user out.
            Close();
        }

        private void InitCompletionWords()
        {
            // A fixed word list that replaces the shared static list each time an editor is
            // created.
            _completionWordsCollection = new List<string>
            {
                "MyOfficeApp",
                "Me",
                "Templates",
                "KeyWords",
                "BlueWords",
                "ProgrammingWords",
                "MsgBox()"
            };
        }

        /// <summary>
        /// Whatever highlighting name the editor has, every path leaves _foldingStrategy null with
        /// default indentation. The method therefore ends by uninstalling any folding manager, and
        /// only HighlightingComboBox_OnSelectionChanged installs folding.
        /// </summary>
        private void InitFoldings()
        {
            if (SourceCodeEditor.SyntaxHighlighting == null)
            {
                // no bracket matching possible
                _foldingStrategy = null;
            }
            else
            {

                SourceCodeEditor.TextArea.IndentationStrategy = new DefaultIndentationStrategy();

                switch (SourceCodeEditor.SyntaxHighlighting.Name)
                {
                    default:
                        SourceCodeEditor.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
                        _foldingStrategy = null;
                        break;
                }
            }
            if (_foldingStrategy != null)
            {
                if (_foldingManager == null)
                    _foldingManager = FoldingManager.Install(SourceCodeEditor.TextArea);
                UpdateFoldings();
            }
            else
            {
                if (_foldingManager != null)
                {
                    FoldingManager.Uninstall(_foldingManager);
                    _foldingManager = null;
                }
            }
        }

        private void InitializeEditor()
        {
            // The completion handlers are attached in code rather than XAML. The TextEntered
            // handler reads the static word list, which the constructor has already filled.
            SourceCodeEditor.TextArea.TextEntering += rtbSourceCode_TextArea_TextEntering;
            SourceCodeEditor.TextArea.TextEntered += rtbSourceCode_TextArea_TextEntered;

            SourceCodeEditor.Options.ShowColumnRuler = false;
            SourceCodeEditor.Options.ShowEndOfLine = true;
            SourceCodeEditor.Options.ShowTabs = true;

            // Every two seconds the folds are rebuilt from the current document, which keeps them
            // in step with typing; UpdateFoldings does nothing while no strategy is set.
            var foldingUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            foldingUpdateTimer.Tick += delegate { UpdateFoldings(); };
            foldingUpdateTimer.Start();

            // Picks a fixed entry of the highlighting combo by position, so reordering its items
            // changes the default selection.
            HighlightingCombo.SelectedItem = HighlightingCombo.Items[14];

            InitFoldings();

        }

        private void LoadInstructions()
        {
            // ProjectV2 tests show instructions for the whole test; every other run type shows
            // instructions for the current question.
            if (_testType == ETestRunType.ProjectV2)
                InstructionsBrowser.Navigate(UriProjectInstructions);
            else
                InstructionsBrowser.Navigate(UriInstructions);
        }

        /// <summary>
        /// Each of the four move methods moves the list's position and then redraws everything from
        /// the new Current question.
        /// </summary>
        private void MoveFirst()
        {
            SelectedData.Questions.MoveFirst();
            FillWithQuestionData(SelectedData.Questions.Current);
        }

        private void MoveLast()
        {
            SelectedData.Questions.MoveLast();
            FillWithQuestionData(SelectedData.Questions.Current);
        }

        private void MoveNext()
        {
            SelectedData.Questions.MoveNext();
            FillWithQuestionData(SelectedData.Questions.Current);
        }

        private void MovePrevious()
        {
            SelectedData.Questions.MovePrevious();
            FillWithQuestionData(SelectedData.Questions.Current);
        }

        private void GoToLogout()
        {
            // The login window reuses the same CommObject after its test id, code, user name and
            // password are cleared.
            var login = new Login { CommObject = CommObject };
            login.CommObject.TestID = 0;
            login.CommObject.Code = string.Empty;
            login.CommObject.Username = string.Empty;
            login.CommObject.Password = string.Empty;
            login.Show();

            // Clearing CommObject makes CodeEditor_Closing skip a second logout and makes
            // SwitchServer stop after the version text. Clearing UserSigned makes Loaded stop
            // before binding questions.
            CommObject = null;
            UserSigned = null;
            UserTest = null;
            Test = null;
            IsNewTest = false;
        }

        private async void SaveLive(string comment = "")
        {
            // Blank or placeholder text is rejected before the confirmation, so a live save never
            // sends an empty script.
            if (string.IsNullOrEmpty(GetRtbSourceCode()))
            {
                MessageBox.Show("Please type the Source Code for the Question", "ObviVan Validation Tool", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var sb = new StringBuilder();
            sb.AppendLine("Are you sure you want to save the source code in LIVE SITE for this question?");
            sb.AppendLine(string.Format("{0}: {1}", SelectedData.Questions.Current.Id, SelectedData.Questions.Current.Name));

            if (MessageBox.Show(sb.ToString(), "ObviVan Validation Tool", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                try
                {
                    // Copies the trimmed editor text into the current question, so the script sent
                    // below is exactly what is in the editor.
                    SaveSourceCode();
                    var userName = $"{UserSigned.Firstname} {UserSigned.Lastname}";
                    // ConfigureAwait(true) resumes on the UI thread, which the dialogs below need.
                    // The user name is sent as "Firstname Lastname".
                    ResultResponse response = await VToolContext.UpdateScriptAsync(SelectedData.Questions.Current.Id, SelectedData.Questions.Current.Script, userName, comment).ConfigureAwait(true);

                    if (response.Success)
                    {
                        DialogFactory.CreateErrorDialog("The source code of the question has been saved successfully in LIVE SITE", "6567").ShowDialog();
                    }
                    else
                    {
                        DialogFactory.CreateErrorDialog("Error trying to persist script. Maybe your not allowed.", "6568").ShowDialog();
                    }
                }
                catch (Exception exp)
                {
                    // Failures here are shown to the user but not written to the log, unlike the
                    // mirror save.
                    DialogFactory.CreateErrorDialog("SaveLive() service", exp, "6456").ShowDialog();
                }

            }
        }

        /// <summary>
        /// Follows the same steps as SaveLive but posts to the mirror endpoint and logs any
        /// exception before showing it.
        /// </summary>
        private async void SaveMirror(string comment = "")
        {
            if (string.IsNullOrEmpty(GetRtbSourceCode()))
            {
                MessageBox.Show("Please type the Source Code for the Question", "ObviVan Validation Tool", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var sb = new StringBuilder();
            sb.AppendLine("Are you sure you want to save the source code for this question?");
            sb.AppendLine(string.Format("{0}: {1}", SelectedData.Questions.Current.Id, SelectedData.Questions.Current.Name));

            if (MessageBox.Show(sb.ToString(), "ObviVan Validation Tool", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                SaveSourceCode();
                var userName = $"{UserSigned.Firstname} {UserSigned.Lastname}";
                ResultResponse response = await VToolContext.UpdateScriptMirrorAsync(SelectedData.Questions.Current.Id, SelectedData.Questions.Current.Script, userName, comment);

                if (response.Success)
                {
                    DialogFactory.CreateErrorDialog("The source code of the question has been saved successfully in MIRROR SITE", "6567").ShowDialog();
                }
                else
                {
                    DialogFactory.CreateErrorDialog("Error trying to persist script. Maybe your not allowed.", "6568").ShowDialog();
                }
            }
            catch (Exception exp)
            {
                _logger.Error("", exp);
                DialogFactory.CreateErrorDialog("SaveMirror() service", exp, "6459").ShowDialog();
            }
        }

        /// <summary>
        /// Only non-empty text replaces the stored script, so clearing the editor, or leaving the
        /// placeholder, keeps the previous script in the question.
        /// </summary>
        private void SaveSourceCode()
        {
            string sourceCode = GetRtbSourceCode();
            if (!string.IsNullOrEmpty(sourceCode))
            {
                SelectedData.Questions.Current.Script = sourceCode;
            }
        }

        /// <summary>
        /// Calls the strategy's own UpdateFoldings on the current document; with no strategy
        /// nothing happens. It runs both from the two-second timer and after a highlighting change.
        /// </summary>
        private void UpdateFoldings()
        {
            if (_foldingStrategy is BraceFoldingStrategy)
            {
                ((BraceFoldingStrategy)_foldingStrategy).UpdateFoldings(_foldingManager, SourceCodeEditor.Document);
            }
            if (_foldingStrategy is XmlFoldingStrategy)
            {
                ((XmlFoldingStrategy)_foldingStrategy).UpdateFoldings(_foldingManager, SourceCodeEditor.Document);
            }


        }
        #endregion

    }
}
