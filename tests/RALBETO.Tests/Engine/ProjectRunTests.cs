using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Models.Enum;
using RALBETO.VC.Engine;
using RALBETO.VC.Engine.Dynamic.Code;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace RALBETO.Tests.Engine
{
    /// <summary>A project as ProjectTestRunner runs it: one assembly, one Validate{Id} per question.</summary>
    [Collection("Engine")]
    public class ProjectRunTests
    {
        // Question 11 opens the saved project (else the template) and checks the first yellow word;
        // question 12 checks a heading.
        private const string OpenAndCheckYellow =
            "If Not CBool(Parameters(0)) Then\n" +
            "    If ExistsFile(CStr(Parameters(2))) Then\n" +
            "        MyOfficeApp.Documents.Open(CStr(Parameters(2)))\n" +
            "    Else\n" +
            "        MyOfficeApp.Documents.Open(Parameters(1)(0))\n" +
            "    End If\n" +
            "    Return True\n" +
            "End If\n" +
            "Return New Object() {MyOfficeApp.ActiveDocument.Content.Text.Contains(CStr(Parameters(8)(0)))}";

        /// <summary>
        /// On "Report draft. Summary: done" this returns {true, false}: the text starts with
        /// "Report" but has no "Appendix".
        /// </summary>
        private const string CheckHeading =
            "If Not CBool(Parameters(0)) Then Return True\n" +
            "Dim text As String = MyOfficeApp.ActiveDocument.Content.Text\n" +
            "Return New Object() {text.StartsWith(\"Report\"), text.Contains(\"Appendix\")}";

        private readonly EngineSetup _setup;

        public ProjectRunTests(EngineSetup setup)
        {
            _setup = setup;
        }

        [Fact]
        public async Task WordProjectOpensTheSavedProjectSavesItAndGradesEachQuestion()
        {
            // A saved project already exists as 0_41.docx. The pre-code of question 11 is handed
            // its path, finds the file, and opens it instead of the template.
            _setup.Template("report.docx", "Template");
            var saved = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, "0_41.docx");
            File.WriteAllText(saved, "Report draft");
            // The last list gives "Summary" as the word question 11's script reads as
            // Parameters(8)(0). The text written into the document below contains it, so
            // Validate11 returns {true}.
            var assembly = Factory.Instance.CreateProjectAssembly(
                "en", EOfficeApp.Word, 2013, new List<string> { "report.docx" }, "ObviVanTemplates",
                new List<CodeTuple> { new CodeTuple(11, OpenAndCheckYellow), new CodeTuple(12, CheckHeading) },
                null, null, null, null, null, new List<string> { "Summary" });
            var compiler = new Compiler(assembly, ClientPaths.Instance.EnvDeployBase, "ObviVanTemplates", "en",
                                        "ObviVanTemplates", ClientPaths.Instance.SampleDocumentsUpdatable);
            var errors = new StringBuilder();

            Assert.True(compiler.ProjectPreCodeCompiler(ref errors, "Validate11", saved), errors.ToString());

            var word = (Word.Application)compiler.DynamicObject.GetType().GetProperty("MyOfficeApp").GetValue(compiler.DynamicObject);
            Assert.Equal(saved, word.ActiveDocument.FullName);
            word.ActiveDocument.Content.Text = "Report draft. Summary: done";

            var target = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, "0_42");
            // The returned builder holds errors, so an empty string means the save succeeded. The
            // target is passed without extension and the file appears with ".docx" added.
            Assert.Equal(string.Empty, (await compiler.SaveAsCodeCompiler(target)).ToString());
            Assert.Equal("Report draft. Summary: done", File.ReadAllText(target + ".docx"));

            Assert.Equal(new object[] { true }, compiler.ProjectValidationCodeCompiler(ref errors, "Validate11"));
            Assert.Equal(new object[] { true, false }, compiler.ProjectValidationCodeCompiler(ref errors, "Validate12"));

            // Closing returns true, and the application object reports HasQuit.
            Assert.True(await compiler.CallDynamicCloseAppMethodAsync());
            Assert.True(word.HasQuit);
        }

        [Fact]
        public async Task SaveAfterTheScriptWasClosedReportsAnErrorAndWritesNothing()
        {
            var assembly = Factory.Instance.CreateProjectAssembly(
                "en", EOfficeApp.Word, 2013, new List<string>(), "ObviVanTemplates",
                new List<CodeTuple> { new CodeTuple(11, CheckHeading) }, null, null, null, null, null);
            var compiler = new Compiler(assembly, ClientPaths.Instance.EnvDeployBase, "ObviVanTemplates", "en",
                                        "ObviVanTemplates", ClientPaths.Instance.SampleDocumentsUpdatable);
            var errors = new StringBuilder();
            // CheckHeading's pre-code returns True without opening anything, so the empty path is
            // never used.
            Assert.True(compiler.ProjectPreCodeCompiler(ref errors, "Validate11", ""), errors.ToString());

            compiler.CallDynamicCloseAppMethod();
            var target = Path.Combine(ClientPaths.Instance.MySavedProjectsRoot, "0_43");

            // Once the script's application is closed, save-as reports #009 and writes no file.
            Assert.Contains("#009", (await compiler.SaveAsCodeCompiler(target)).ToString());
            Assert.False(File.Exists(target + ".docx"));
        }
    }
}
