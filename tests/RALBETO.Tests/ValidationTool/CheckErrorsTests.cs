using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic;
using RALBETO.Client.Common;
using RALBETO.Client.Models.Enum;
using Xunit;

namespace RALBETO.Tests.ValidationTool
{
    /// <summary>
    /// Check Errors of the code editor (CodeEditor.CmdCheckErrors_OnClick): the editor text is
    /// pasted as the body of ErrorCheckClass.ErrorCheck, compiled with VBCodeProvider against the
    /// Office assemblies at the %windir% paths, and each error is listed at Line - 29. The window
    /// itself is WPF, so the same CodeDOM steps run here through the common library's MsOfficeHelper, with the
    /// vbnc and Office stand-ins that EngineSetup puts on PATH and windir.
    /// </summary>
    [Collection("Engine")]
    public class CheckErrorsTests
    {
        private static CompilerErrorCollection CheckErrors(string productName, int categoryVersion, string editorText)
        {
            var eapp = MsOfficeHelper.Instance.DetermineEapp(productName);
            var refParameters = new CompilerParameters { GenerateInMemory = true };
            refParameters.ReferencedAssemblies.Add("System.dll");
            refParameters.ReferencedAssemblies.Add("System.Xml.dll");
            refParameters.ReferencedAssemblies.Add("System.Drawing.dll");
            refParameters.ReferencedAssemblies.Add("Microsoft.VisualBasic.dll");
            refParameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            MsOfficeHelper.Instance.AddOfficeAssemblies(ref refParameters, eapp, categoryVersion);

            var cc = new CodeNamespace("ErrorCheckNamespace");
            string fieldname, fieldtype, assemblyNspace;
            MsOfficeHelper.Instance.DetermineOfficeAppDynamicFieldAndNamespace(eapp, out fieldname, out assemblyNspace, out fieldtype);
            foreach (var ns in new[] { "Microsoft.VisualBasic", "System", "System.Diagnostics", "System.Text", "System.IO", "System.Environment",
                                       "System.Xml", "System.Windows.Forms", "Microsoft.Office.Core", "System.Collections.Generic", "Microsoft.Win32", assemblyNspace })
                cc.Imports.Add(new CodeNamespaceImport(ns));

            var declaration = new CodeTypeDeclaration("ErrorCheckClass");
            cc.Types.Add(declaration);
            MsOfficeHelper.Instance.AddOfficeAppFieldToDynamicClass(fieldtype, ref declaration);
            var compileFunction = new CodeMemberMethod { Name = "ErrorCheck", Attributes = MemberAttributes.Public, ReturnType = new CodeTypeReference("Object") };
            compileFunction.Parameters.Add(new CodeParameterDeclarationExpression("Object()", "ParamArray Parameters"));
            compileFunction.Statements.Add(new CodeSnippetExpression(editorText));
            declaration.Members.Add(compileFunction);

            var sw = new StringBuilder();
            new VBCodeProvider().GenerateCodeFromNamespace(cc, new StringWriter(sw), new CodeGeneratorOptions { IndentString = "".PadLeft(3) });
            return new VBCodeProvider().CompileAssemblyFromSource(refParameters, sw.ToString()).Errors;
        }

        [Fact]
        public void ScriptWithoutErrorsCompilesAgainstTheOfficeAssemblies()
        {
            // parameters(1) is the templates list the engine passes (List(Of String)).
            var errors = CheckErrors("Excel", 2010,
                "Dim templates As List(Of String) = CType(Parameters(1), List(Of String))\n" +
                "If CBool(Parameters(0)) Then Return New Object() {MyOfficeApp IsNot Nothing, templates.Count > 0}\n" +
                "Return True");

            Assert.Empty(errors.Cast<CompilerError>().Where(e => !e.IsWarning));
        }

        [Fact]
        public void ErrorsAreListedOnTheirEditorLine()
        {
            var errors = CheckErrors("Excel", 2010,
                "Dim ok As Boolean = True\n" +
                "Dim n As Integer = undefinedName\n" +
                "Return ok");

            var error = Assert.Single(errors.Cast<CompilerError>().Where(e => !e.IsWarning));
            Assert.Equal(2, error.Line - 29);
            Assert.Contains("undefinedName", error.ErrorText);
        }
    }
}
