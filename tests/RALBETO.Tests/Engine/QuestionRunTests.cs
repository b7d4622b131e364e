using System;
using System.IO;
using System.Linq;
using System.Text;
using RALBETO.VC.Engine.Dynamic.Code;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace RALBETO.Tests.Engine
{
    /// <summary>A question as the client runs it: Factory's VToolAssembly, then Compiler's passes.</summary>
    [Collection("Engine")]
    public class QuestionRunTests
    {
        // Preparation pass: open the template. Validation pass: one Boolean per point, from the
        // document's text (point 1 by the first orange word of the instructions).
        private const string LetterScript =
            "If Not CBool(Parameters(0)) Then\n" +
            "    MyOfficeApp.Documents.Open(Parameters(1)(0))\n" +
            "    Return MyOfficeApp.Documents.Count = 1\n" +
            "End If\n" +
            "Dim text As String = MyOfficeApp.ActiveDocument.Content.Text\n" +
            "Return New Object() {text.Contains(CStr(Parameters(2)(0))), text.StartsWith(\"Dear Madam\")}";

        /// <summary>
        /// xUnit passes it in through the constructor; it supplies the template files, the scratch
        /// root and the windir value restored below.
        /// </summary>
        private readonly EngineSetup _setup;

        public QuestionRunTests(EngineSetup setup)
        {
            _setup = setup;
        }

        [Fact]
        public void WordQuestionOpensTheTemplateAndGradesEachPointByTheDocument()
        {
            // The template is checked again at the end: its path must be the active document's,
            // and the file must still read "Dear Sir," after the run, so nothing is saved back to
            // it.
            var template = _setup.Template("letter.docx", "Dear Sir,");
            var question = EngineSetup.Question("Word", 2013, LetterScript, "letter.docx");
            ((RALBETO.Client.Models.Entities.Question)question).OrangeWords = new[] { "Kind regards" }.ToList();
            var compiler = new Compiler(EngineSetup.QuestionAssembly(question));
            var errors = new StringBuilder();

            Assert.True(compiler.TestPreCodeCompiler(ref errors), errors.ToString());

            // Read by reflection because the compiled class is generated at run time and has no
            // static type in this code.
            var word = (Word.Application)compiler.DynamicObject.GetType().GetProperty("MyOfficeApp").GetValue(compiler.DynamicObject);
            Assert.True(word.Visible);
            Assert.Equal(template, word.ActiveDocument.FullName);

            // This text contains the orange word but starts with "Dear Sir", so the script returns
            // {true, false}: point 1 passes, point 2 fails.
            word.ActiveDocument.Content.Text = "Dear Sir,\nthe parcel arrived.\nKind regards";
            var points = compiler.TestValidationCodeCompiler(ref errors);

            Assert.Equal(new object[] { true, false }, Assert.IsType<object[]>(points));

            compiler.CallDynamicCloseAppMethod();
            compiler.CallDynamicFinalCloseAppMethod();

            Assert.True(word.HasQuit);
            Assert.Equal(0, word.Documents.Count);
            Assert.Null(compiler.DynamicObject);
            Assert.Equal("Dear Sir,", File.ReadAllText(template));
        }

        [Fact]
        public void ScriptWithAVbErrorFailsToCompileNamingItsLine()
        {
            var assembly = EngineSetup.QuestionAssembly(EngineSetup.Question("Word", 2013, "Dim a As Integer = 1\nReturn undefinedName"));
            // One-based line of the failing statement in the generated source, so the expected
            // number follows wherever Factory places the script; FindIndex gives -1 if the line is
            // absent, which would make this 0.
            var line = Array.FindIndex(assembly.CodeAssembly.Split('\n'), l => l.Contains("Return undefinedName")) + 1;
            var errors = new StringBuilder();

            Assert.False(new Compiler(assembly).TestPreCodeCompiler(ref errors));

            var message = errors.ToString();
            Assert.Contains("Errors:", message);
            Assert.Contains("Line: " + line + Environment.NewLine + "Detail: 'undefinedName' is not declared", message);
        }

        [Fact]
        public void MissingPiaNamesTheApplicationAndOfficeVersion()
        {
            var empty = Path.Combine(_setup.Root, "no-office");
            Directory.CreateDirectory(empty);
            var compiler = new Compiler(EngineSetup.QuestionAssembly(EngineSetup.Question("Excel", 2010, "Return True")));
            var errors = new StringBuilder();

            // windir is process-wide, so finally restores it for the tests that still need the
            // PIAs.
            Environment.SetEnvironmentVariable("windir", empty);
            try
            {
                Assert.False(compiler.CheckOfficeAssemblies());
                Assert.False(compiler.TestPreCodeCompiler(ref errors));
            }
            finally
            {
                Environment.SetEnvironmentVariable("windir", _setup.Windir);
            }

            Assert.Contains("Failed to load Microsoft.Office.Interop.Excel.dll PIA file for Office 2010 because", errors.ToString());
        }
    }
}
