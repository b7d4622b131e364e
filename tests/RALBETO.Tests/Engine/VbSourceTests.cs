/*
 * Checks the VB source text that Factory generates, without compiling it. For a single question,
 * the script sits inside ValidateQuestion together with the application's interop import and the
 * close subs. For a project, each CodeTuple becomes its own ValidateN function, in list order. One
 * data row covers each Office application.
 */
using System.Collections.Generic;
using RALBETO.Client.Models.Enum;
using RALBETO.VC.Engine;
using Xunit;

namespace RALBETO.Tests.Engine
{
    public class VbSourceTests
    {
        private const string Script = "Return New Object() {Parameters(0)}";

        [Theory]
        [InlineData("Word", "Microsoft.Office.Interop.Word")]
        [InlineData("Excel", "Microsoft.Office.Interop.Excel")]
        [InlineData("PowerPoint", "Microsoft.Office.Interop.PowerPoint")]
        [InlineData("Access", "Microsoft.Office.Interop.Access")]
        [InlineData("Outlook", "Microsoft.Office.Interop.Outlook")]
        public void QuestionSourceWrapsTheScriptInValidateQuestion(string app, string interop)
        {
            var code = EngineSetup.QuestionAssembly(EngineSetup.Question(app, 2013, Script)).CodeAssembly;

            // Carriage returns are dropped so the import check holds whether the source uses CRLF
            // or LF line ends.
            Assert.Contains("Imports " + interop + "\n", code.Replace("\r", ""));
            Assert.Contains("Private _myOfficeApp As " + interop + ".Application", code);
            Assert.Contains("Public Overridable Function ValidateQuestion(ByVal ParamArray Parameters As Object()) As [Object]", code);
            Assert.Contains(Script, code);
            Assert.Contains("Sub CloseApp()", code);
            Assert.Contains("Sub FinalCloseApp()", code);
            // An exact, case-sensitive match: the DAO import and SetUserDbSavePath must appear for
            // Access and for no other application.
            Assert.Equal(app == "Access", code.Contains("Imports Microsoft.Office.interop.access.dao"));
            Assert.Equal(app == "Access", code.Contains("Sub SetUserDbSavePath()"));
        }

        [Theory]
        [InlineData(EOfficeApp.Word, "Microsoft.Office.Interop.Word")]
        [InlineData(EOfficeApp.Excel, "Microsoft.Office.Interop.Excel")]
        [InlineData(EOfficeApp.PowerPoint, "Microsoft.Office.Interop.PowerPoint")]
        [InlineData(EOfficeApp.Access, "Microsoft.Office.Interop.Access")]
        [InlineData(EOfficeApp.Outlook, "Microsoft.Office.Interop.Outlook")]
        public void ProjectSourceHasOneValidateMethodPerQuestion(EOfficeApp app, string interop)
        {
            // The first tuple value becomes the function name suffix, so ids 11 and 12 give
            // Validate11 and Validate12.
            var scripts = new List<CodeTuple> { new CodeTuple(11, "Return 11"), new CodeTuple(12, "Return 12") };

            var code = Factory.Instance.CreateProjectAssembly("en", app, 2013, new List<string>(), "ObviVanTemplates",
                                                              scripts, null, null, null, null, null).CodeAssembly;

            Assert.Contains("Private _myOfficeApp As " + interop + ".Application", code);
            Assert.Contains("Function Validate11(ByVal ParamArray Parameters As Object()) As [Object]", code);
            Assert.Contains("Function Validate12(ByVal ParamArray Parameters As Object()) As [Object]", code);
            // The scripts must keep the list's order in the source.
            Assert.True(code.IndexOf("Return 11") < code.IndexOf("Return 12"));
            // Project source uses only the numbered functions, plus the SaveAs and ExistsFile
            // helpers checked next.
            Assert.DoesNotContain("ValidateQuestion", code);
            Assert.Contains("Sub SaveAs(ByVal ParamArray Parameters As Object())", code);
            Assert.Contains("Function ExistsFile(", code);
        }
    }
}
