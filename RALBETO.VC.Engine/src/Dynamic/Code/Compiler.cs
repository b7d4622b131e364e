/*
 * Compiles Visual Basic source carried by a VToolAssembly into an in-memory assembly with
 * VBCodeProvider, referencing the Office interop assemblies that match the assembly's Office
 * version and application, and then drives the resulting script object through reflection. One of
 * the pre-code compile methods must run first: it builds the assembly, creates the script instance
 * and stores it in DynamicObject, which the validation, save, minimize and close methods then
 * reuse. Each later call looks up a script method by name, so the script type must expose those
 * names with matching parameter lists. Most failures come back through a StringBuilder passed by
 * reference, tagged with a short code and number.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Aspects;
using RALBETO.Client.Models.Enum;

namespace RALBETO.VC.Engine.Dynamic.Code
{
    /// <summary>
    ///     Compilador de sintaxis básico, compila código fuente y lo carga en diferentes padres (aplicaciones de Office).
    /// </summary>
    public class Compiler
    {
        /// <summary>
        /// Office application taken from the VToolAssembly at construction; it selects the interop
        /// references, the interop file checked on disk, the file named in load-failure messages
        /// and whether Access-only steps run.
        /// </summary>
        private readonly EOfficeApp _officeAppValue;

        /// <summary>
        /// Source text of the last compile; set by both pre-code compile methods and named in their
        /// lock-contract attributes.
        /// </summary>
        private string _sourceCode;

        /// <summary>
        /// Only the VToolAssembly argument is used; the path, folder and language arguments are not
        /// stored, so this overload behaves exactly like the one-argument constructor.
        /// </summary>
        public Compiler(VToolAssembly sVToolAssembly, string startupPath, string docsFolder, string lang,
            string appFolder, string destinationDirectory)
        {
            StructVToolAssembly = sVToolAssembly;
            _officeAppValue = sVToolAssembly.Application;
            // Version is read as a number elsewhere (2007, 2010 or 2013 in the switches), so this
            // string is that number in text form, e.g. "2010", used only in the load-failure
            // message.
            TestVersion = sVToolAssembly.Version.ToString();
        }

        /// <summary>
        ///     Compilador de código fuente.
        /// </summary>
        /// <param name="sVToolAssembly">Estructura VToolAssembly.</param>
        public Compiler(VToolAssembly sVToolAssembly)
        {
            StructVToolAssembly = sVToolAssembly;
            _officeAppValue = sVToolAssembly.Application;
            TestVersion = sVToolAssembly.Version.ToString();
        }

        /// <summary>
        ///     Determina el tipo de aplicación a instalar.
        /// </summary>
        public virtual EOfficeApp Application => _officeAppValue;

        /// <summary>
        ///     Clase que representa el core de la aplicación.
        /// </summary>
        public object DynamicObject { get; set; }

        /// <summary>
        ///     Lista de tuplas con los scripts de los scripts para los clientes que ya tienen la aplicación instalada.
        /// </summary>
        public List<CodeTuple> ScriptTuples => StructVToolAssembly.ScriptTuples;

        /// <summary>
        ///     Estructura VToolAssembly con la información para llenar las tuplas de código.
        /// </summary>
        private VToolAssembly StructVToolAssembly { get; }

        /// <summary>
        ///     Versión de Office que se muestra en los mensajes.
        /// </summary>
        private string TestVersion { get; set; }

        /// <summary>
        ///     Agrega los ensamblados comunes para compilar el código.
        /// </summary>
        /// <param name="comParams">Parámetros del compilador.</param>
        private void AddCommonAssemblies(ref CompilerParameters comParams)
        {
            // These framework assemblies are given by file name and resolved by the compiler,
            // unlike the Office ones below, which are given as full paths under the Windows
            // directory.
            comParams.ReferencedAssemblies.Add("System.dll");
            comParams.ReferencedAssemblies.Add("System.Xml.dll");
            comParams.ReferencedAssemblies.Add("System.Drawing.dll");
            comParams.ReferencedAssemblies.Add("Microsoft.VisualBasic.dll");
            comParams.ReferencedAssemblies.Add("System.Windows.Forms.dll");
        }

        /// <summary>
        ///     Agrega los ensambaldos específicos para Office de acuerdo a la versión y a la aplicación a utilizar.
        /// </summary>
        /// <param name="comParams">Parámetros para el compilador.</param>
        private void AddOfficeAssemblies(ref CompilerParameters comParams)
        {
            // The interop paths are built by plain concatenation, so windir must have no trailing
            // separator; each path literal starts with a backslash.
            var windir = Environment.GetEnvironmentVariable("windir");
            switch (StructVToolAssembly.Version)
            {
                // Every version branch first adds the shared Office.dll and then the one interop
                // assembly for the application; Access also adds data-access assemblies.
                case 2007:
                    comParams.ReferencedAssemblies.Add(windir +
                                                       @"\assembly\GAC\Office\12.0.0.0__71e9bce111e9429c\Office.dll");
                    switch (_officeAppValue)
                    {
                        case EOfficeApp.Word:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\Microsoft.Office.Interop.Word\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                            break;
                        // Workbook shares the Word interop assembly, in the same way that
                        // Spreadsheet shares the Excel one.
                        case EOfficeApp.Workbook:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\Microsoft.Office.Interop.Word\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                            break;
                        case EOfficeApp.Excel:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\Microsoft.Office.Interop.Excel\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                            break;
                        case EOfficeApp.Spreadsheet:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\Microsoft.Office.Interop.Excel\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                            break;
                        case EOfficeApp.PowerPoint:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\Microsoft.Office.Interop.PowerPoint\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll");
                            break;
                        // For 2007, Access additionally references the ADODB and dao assemblies
                        // from the GAC; 2010 and 2013 reference the Access Dao interop assembly
                        // instead.
                        case EOfficeApp.Access:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\Microsoft.Office.Interop.Access\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll");
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\ADODB\7.0.3300.0__b03f5f7f11d50a3a\ADODB.dll");
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\dao\10.0.4504.0__31bf3856ad364e35\dao.dll");
                            break;
                        case EOfficeApp.Outlook:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC\Microsoft.Office.Interop.Outlook\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll");
                            break;
                    }
                    break;
                case 2010:
                    comParams.ReferencedAssemblies.Add(windir +
                                                       @"\assembly\GAC_MSIL\Office\14.0.0.0__71e9bce111e9429c\Office.dll");
                    switch (_officeAppValue)
                    {
                        case EOfficeApp.Word:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                            break;
                        case EOfficeApp.Workbook:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                            break;
                        case EOfficeApp.Excel:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                            break;
                        case EOfficeApp.Spreadsheet:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                            break;
                        case EOfficeApp.PowerPoint:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.PowerPoint\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll");
                            break;
                        case EOfficeApp.Access:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll");
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access.Dao\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.Dao.dll");
                            break;
                        case EOfficeApp.Outlook:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Outlook\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll");
                            break;
                    }
                    break;
                case 2013:
                    comParams.ReferencedAssemblies.Add(windir +
                                                       @"\assembly\GAC_MSIL\Office\15.0.0.0__71e9bce111e9429c\Office.dll");
                    switch (_officeAppValue)
                    {
                        case EOfficeApp.Word:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                            break;
                        case EOfficeApp.Workbook:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll");
                            break;
                        case EOfficeApp.Excel:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                            break;
                        case EOfficeApp.Spreadsheet:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll");
                            break;
                        case EOfficeApp.PowerPoint:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.PowerPoint\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll");
                            break;
                        case EOfficeApp.Access:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll");
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access.Dao\15.0.0.0__71e9bce111e9429c\Microsoft.Office.interop.access.dao.dll");
                            break;
                        case EOfficeApp.Outlook:
                            comParams.ReferencedAssemblies.Add(windir +
                                                               @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Outlook\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll");
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        ///     Genera la lista de plantillas (si las hay) con la información de el código fuente.
        /// </summary>
        /// <returns>Lista con las plantillas generadas por el código fuente.</returns>
        private List<string> AssemblyTemplates()
        {
            // Returns null, not an empty list, when the VToolAssembly has no resource list;
            // callers only call this when the list is non-empty, so they get null in parameters[1]
            // otherwise.
            List<string> templates = null;
            if (StructVToolAssembly.Resources == null) return null;
            templates = new List<string>();
            // Each resource entry is treated as a path relative to the sample-documents root, e.g.
            // a resource "a.dotx" becomes Path.Combine(root, "a.dotx"); order matches the
            // Resources list.
            StructVToolAssembly.Resources.ForEach(
                t => templates.Add(Path.Combine(ClientPaths.Instance.MySampleDocumentsRoot, t)));
            return templates;
        }

        /// <summary>
        /// Calls the script's parameterless CloseApp and then drops the script instance; any
        /// failure, including a missing CloseApp, is swallowed, so callers get no signal of
        /// success.
        /// </summary>
        public void CallDynamicCloseAppMethod()
        {
            if (DynamicObject == null) return;
            try
            {
                // InvokeMember with BindingFlags.InvokeMethod and a null argument array requires a
                // public parameterless CloseApp on the script type; otherwise it throws and the
                // catch below ignores it.
                DynamicObject.GetType()
                    .InvokeMember("CloseApp", BindingFlags.InvokeMethod, null, DynamicObject, null);
                DynamicObject = null;
                // Two collect-and-wait-for-finalizers passes, so that objects the script released,
                // and objects only freed once their finalizers have run, are collected before
                // returning.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // Blocks the calling thread for half a second after the cleanup before returning.
                Thread.Sleep(500);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Unlike the synchronous version, this neither clears DynamicObject nor forces collection,
        /// and a failure inside CloseApp propagates out of the awaited task instead of being
        /// ignored.
        /// </summary>
        public async Task<bool> CallDynamicCloseAppMethodAsync()
        {
            if (DynamicObject == null) return false;
            // InvokeDynamicMethodAsync also checks for null, but this early check returns false
            // without starting a thread-pool task.
            return await InvokeDynamicMethodAsync("CloseApp");
        }

        /// <summary>
        /// Calls the script's CloseDialogs and keeps DynamicObject, so the script stays usable
        /// afterwards; failures are ignored.
        /// </summary>
        public void CallDynamicCloseDialogsMethod()
        {
            if (DynamicObject == null) return;
            try
            {
                DynamicObject.GetType()
                    .InvokeMember("CloseDialogs", BindingFlags.InvokeMethod, null, DynamicObject, null);
                // Same double collection and half-second wait as CallDynamicCloseAppMethod.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(500);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns false when no script exists; exceptions thrown by CloseDialogs are not caught
        /// here.
        /// </summary>
        public async Task<bool> CallDynamicCloseDialogsMethodAsync()
        {
            if (DynamicObject == null) return false;
            return await InvokeDynamicMethodAsync("CloseDialogs");
        }

        /// <summary>
        /// Same sequence as CallDynamicCloseAppMethod but calls FinalCloseApp; the script instance
        /// is dropped and failures are ignored.
        /// </summary>
        public void CallDynamicFinalCloseAppMethod()
        {
            if (DynamicObject == null) return;
            try
            {
                DynamicObject.GetType()
                    .InvokeMember("FinalCloseApp", BindingFlags.InvokeMethod, null, DynamicObject, null);
                DynamicObject = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(500);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns true when there is no script, whereas the other async helpers return false in
        /// that case, so a caller gets true both when nothing remained to close and when
        /// FinalCloseApp ran.
        /// </summary>
        public async Task<bool> CallDynamicFinalCloseAppMethodAsync()
        {
            if (DynamicObject == null) return true;
            return await InvokeDynamicMethodAsync("FinalCloseApp");
        }

        /// <summary>
        ///     Obtiene la ruta en la que se guardó la base de datos del Usuario.
        /// </summary>
        /// <returns>Cadena con la ruta. De lo contrario null si no se guardó.</returns>
        public object CallDynamicGetUserDbSavePathMethod()
        {
            // Stays null when there is no script, when the call throws, or when the script itself
            // returns null; callers cannot tell these cases apart.
            object result = null;
            if (DynamicObject == null) return null;
            try
            {
                result = DynamicObject.GetType()
                    .InvokeMember("GetUserDbSavePath", BindingFlags.InvokeMethod, null, DynamicObject, null);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(500);
            }
            catch (Exception)
            {
                // ignored
            }
            return result;
        }

        /// <summary>
        /// Runs GetUserDbSavePath on the thread pool without the collection passes or the wait;
        /// exceptions from the call propagate through the awaited task.
        /// </summary>
        public async Task<object> CallDynamicGetUserDbSavePathMethodAsync()
        {
            if (DynamicObject == null) return null;
            return await Task.Run(() =>
            {
                return DynamicObject.GetType()
                    .InvokeMember("GetUserDbSavePath", BindingFlags.InvokeMethod, null, DynamicObject, null);
            });
        }

        /// <summary>
        /// Calls MinimizeApp and then clears DynamicObject, so after a successful minimize the
        /// other script helpers find no instance and return early.
        /// </summary>
        public void CallDynamicMinimizeAppMethod()
        {
            if (DynamicObject == null) return;
            try
            {
                DynamicObject.GetType()
                    .InvokeMember("MinimizeApp", BindingFlags.InvokeMethod, null, DynamicObject, null);
                DynamicObject = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                // Unlike the close helpers, a failure here is shown to the user in a message box,
                // which needs a UI thread to be meaningful; DynamicObject is left set in that
                // case.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps DynamicObject set after minimizing, unlike the synchronous version; exceptions
        /// propagate.
        /// </summary>
        public async Task<bool> CallDynamicMinimizeAppMethodAsync()
        {
            if (DynamicObject == null) return false;
            return await InvokeDynamicMethodAsync("MinimizeApp");
        }

        /// <summary>
        ///     Verifica que los ensamblados de Office de acuerdo a la versión y a la aplicación a utilizar se encuentran en el GAC.
        /// </summary>
        /// <returns></returns>
        public bool CheckOfficeAssemblies()
        {
            // Starts empty so that an unrecognised version or application leaves an empty path,
            // which File.Exists reports as missing.
            var piaPath = string.Empty;
            var windir = Environment.GetEnvironmentVariable("windir");
            // The version and application branches mirror AddOfficeAssemblies, so a true result
            // means the application interop path that method will add exists on disk.
            switch (StructVToolAssembly.Version)
            {
                case 2007:
                    switch (_officeAppValue)
                    {
                        case EOfficeApp.Word:
                            piaPath = windir +
                                  @"\assembly\GAC\Microsoft.Office.Interop.Word\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";
                            break;
                        case EOfficeApp.Workbook:
                            piaPath = windir +
                                  @"\assembly\GAC\Microsoft.Office.Interop.Word\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";
                            break;
                        case EOfficeApp.Excel:
                            piaPath = windir +
                                  @"\assembly\GAC\Microsoft.Office.Interop.Excel\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";
                            break;
                        case EOfficeApp.Spreadsheet:
                            piaPath = windir +
                                  @"\assembly\GAC\Microsoft.Office.Interop.Excel\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";
                            break;
                        case EOfficeApp.PowerPoint:
                            piaPath = windir +
                                  @"\assembly\GAC\Microsoft.Office.Interop.PowerPoint\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll";
                            break;
                        case EOfficeApp.Access:
                            piaPath = windir +
                                  @"\assembly\GAC\Microsoft.Office.Interop.Access\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll";
                            break;
                        case EOfficeApp.Outlook:
                            piaPath = windir +
                                  @"\assembly\GAC\Microsoft.Office.Interop.Outlook\12.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll";
                            break;
                    }
                    break;
                case 2010:
                    switch (_officeAppValue)
                    {
                        case EOfficeApp.Word:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";
                            break;
                        case EOfficeApp.Workbook:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";
                            break;
                        case EOfficeApp.Excel:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";
                            break;
                        case EOfficeApp.Spreadsheet:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";
                            break;
                        case EOfficeApp.PowerPoint:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.PowerPoint\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll";
                            break;
                        case EOfficeApp.Access:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll";
                            break;
                        case EOfficeApp.Outlook:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Outlook\14.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll";
                            break;
                    }
                    break;
                case 2013:
                    switch (_officeAppValue)
                    {
                        case EOfficeApp.Word:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";
                            break;
                        case EOfficeApp.Workbook:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Word\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Word.dll";
                            break;
                        case EOfficeApp.Excel:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";
                            break;
                        case EOfficeApp.Spreadsheet:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Excel\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Excel.dll";
                            break;
                        case EOfficeApp.PowerPoint:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.PowerPoint\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.PowerPoint.dll";
                            break;
                        case EOfficeApp.Access:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Access\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Access.dll";
                            break;
                        case EOfficeApp.Outlook:
                            piaPath = windir +
                                  @"\assembly\GAC_MSIL\Microsoft.Office.Interop.Outlook\15.0.0.0__71e9bce111e9429c\Microsoft.Office.Interop.Outlook.dll";
                            break;
                    }
                    break;
            }
            // Only the single application interop file is checked, not Office.dll or the Access
            // data-access files that AddOfficeAssemblies also references. When the version is not
            // 2007, 2010 or 2013, piaPath stays empty and File.Exists returns false.
            return File.Exists(piaPath);
        }

        /// <summary>
        ///     Fuerza el cerrado del proceso de Office, excepto el de PowerPoint.
        /// </summary>
        /// <param name="officeAppValue">La aplicación de Office asociada al script.</param>
        private void CloseOfficeProcess(EOfficeApp officeAppValue)
        {
            // Maps the application to a lowercase process-name fragment; Workbook and Spreadsheet
            // map to the same processes as Word and Excel.
            string officeApp;
            switch (officeAppValue)
            {
                case EOfficeApp.Word:
                    officeApp = "winword";
                    break;
                case EOfficeApp.Workbook:
                    officeApp = "winword";
                    break;
                case EOfficeApp.Excel:
                    officeApp = "excel";
                    break;
                case EOfficeApp.Spreadsheet:
                    officeApp = "excel";
                    break;
                case EOfficeApp.PowerPoint:
                    officeApp = "powerpnt";
                    break;
                case EOfficeApp.Access:
                    officeApp = "msaccess";
                    break;
                case EOfficeApp.Outlook:
                    officeApp = "outlook";
                    break;
                default:
                    officeApp = "";
                    break;
            }
            // PowerPoint and unknown applications are left alone; no process is touched for them.
            if (string.IsNullOrEmpty(officeApp) || officeApp == "powerpnt") return;
            try
            {
                // Matches by substring of the lowercased process name, so any process whose name
                // merely contains the fragment, e.g. "excel" inside a longer name, is killed as
                // well.
                var processesCollection = Process.GetProcesses();
                // The try wraps the whole loop, so a Kill that throws, for example on a process
                // that has already exited or is not accessible, stops the loop and leaves any
                // later matches running.
                for (var indexProc = 0; indexProc < processesCollection.Count(); indexProc++)
                    if (processesCollection[indexProc].ProcessName.ToLower().Contains(officeApp))
                        processesCollection[indexProc].Kill();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        ///     Determina si existen errores con la compilación de código.
        /// </summary>
        /// <param name="exceptions">Regresa la cadena con los errores.</param>
        /// <param name="compilerRes">Resultados de la compilación en el código.</param>
        /// <returns>True si existieron errores, de lo contrario, falso.</returns>
        private bool CompileErrors(ref StringBuilder exceptions, CompilerResults compilerRes)
        {
            // The caller's builder is replaced only when there are errors; on a clean compile it
            // is left exactly as passed in.
            var sb = new StringBuilder();
            var result = false;
            if (compilerRes.Errors.HasErrors)
            {
                result = true;
                // The count is concatenated into the format string itself, so 3 errors gives "3
                // Errors:".
                sb.AppendLine(string.Format(compilerRes.Errors.Count + "{0}", " Errors:"));
                // The collection can also hold warnings, which are listed here with their line and
                // text alongside the errors, while the count above and HasErrors reflect the same
                // collection.
                foreach (CompilerError ce in compilerRes.Errors)
                {
                    sb.AppendLine(string.Format("Line: {0}", ce.Line));
                    sb.AppendLine(string.Format("Detail: {0}", ce.ErrorText));
                }
                exceptions = sb;
            }
            return result;
        }

        /// <summary>
        /// Builds "line1", an empty line and then "line2"; the result replaces the caller's builder
        /// rather than being appended to it.
        /// </summary>
        private StringBuilder CreateExceptionMessage(string line1, string line2)
        {
            var exception = new StringBuilder();
            exception.AppendLine(line1);
            exception.AppendLine();
            exception.AppendLine(line2);
            return exception;
        }

        /// <summary>
        ///     Obtiene el mensaje de la no carga de la librería de Office.
        /// </summary>
        /// <returns>Cadena con el mensaje.</returns>
        private string GetUnLoadMessage()
        {
            // Stays empty for an unrecognised application, leaving a gap where the file name would
            // be in the message.
            var piaFile = string.Empty;
            switch (_officeAppValue)
            {
                case EOfficeApp.Word:
                    piaFile = "Microsoft.Office.Interop.Word.dll";
                    break;
                case EOfficeApp.Workbook:
                    piaFile = "Microsoft.Office.Interop.Word.dll";
                    break;
                case EOfficeApp.Excel:
                    piaFile = "Microsoft.Office.Interop.Excel.dll";
                    break;
                case EOfficeApp.Spreadsheet:
                    piaFile = "Microsoft.Office.Interop.Excel.dll";
                    break;
                case EOfficeApp.PowerPoint:
                    piaFile = "Microsoft.Office.Interop.PowerPoint.dll";
                    break;
                case EOfficeApp.Access:
                    piaFile = "Microsoft.Office.Interop.Access.dll";
                    break;
                case EOfficeApp.Outlook:
                    piaFile = "Microsoft.Office.Interop.Outlook.dll";
                    break;
            }
            // TestVersion is the Office version of the assembly, set in the constructors.
            return string.Format("Failed to load {0} PIA file for Office {1} because it doesn't exist or it wasn't found",
                piaFile, TestVersion);
        }

        /// <summary>
        /// Runs the named script method on a thread pool thread and returns true once it returns;
        /// false only when there is no script. Exceptions, including a missing method or wrong
        /// argument count, surface when the task is awaited, and the script method's return value
        /// is discarded.
        /// </summary>
        public async Task<bool> InvokeDynamicMethodAsync(string methodName, object[] arguments = null)
        {
            if (DynamicObject == null) return false;
            return await Task.Run(() =>
            {
                // DynamicObject is read on the worker thread, so it must not be cleared by another
                // caller while the task is running.
                DynamicObject.GetType()
                    .InvokeMember(methodName, BindingFlags.InvokeMethod, null, DynamicObject, arguments);
                return true;
            });
        }

        /// <summary>
        ///     Compila los códigos de los precandes en el framework.
        /// </summary>
        /// <param name="exceptions">Regresa los errores de la compilación y ejecución.</param>
        /// <param name="methodName">Nombre del método a ejecutar del código.</param>
        /// <returns>Opcional, si se creó el proyecto regresa true, de lo contrario, false.</returns>
        [MethodLog]
        [TracingInformationContracts]
        [TracingVariablesLockContract(new[] {"_sourceCode"})]
        public bool ProjectPreCodeCompiler(ref StringBuilder exceptions, string methodName, string savedProject)
        {
            // Without source the method returns false and leaves exceptions untouched, so an empty
            // message with a false result means there was nothing to compile.
            if (!string.IsNullOrEmpty(StructVToolAssembly.CodeAssembly))
                _sourceCode = StructVToolAssembly.CodeAssembly;
            else
                return false;
            var vbProvider = new VBCodeProvider();
            var comParams = new CompilerParameters();
            AddCommonAssemblies(ref comParams);
            // This path appends to the caller's builder instead of replacing it, so exceptions
            // must not be null here.
            if (!CheckOfficeAssemblies())
            {
                exceptions.AppendLine(GetUnLoadMessage());
                return false;
            }
            // References are added only after the check, so compilation is never attempted without
            // the application's interop file present.
            AddOfficeAssemblies(ref comParams);
            // The compiled assembly is loaded into the current process rather than written out as
            // a file.
            comParams.GenerateInMemory = true;
            // Compilation errors are returned in compilerRes; exceptions thrown by the provider
            // itself are not caught in this method.
            var compilerRes = vbProvider.CompileAssemblyFromSource(comParams, _sourceCode);
            if (CompileErrors(ref exceptions, compilerRes))
                return false;
            // The script must declare this exact namespace-qualified type name with a public
            // parameterless constructor; CreateInstance returns null if the type is not found.
            DynamicObject = compilerRes.CompiledAssembly.CreateInstance("ObviVan.Dynamic.Validations.DynamicQuestion");
            if (DynamicObject == null)
            {
                var line1 = string.Format("Exception PRECDE-PR #006 on {0}:", methodName);
                exceptions = CreateExceptionMessage(line1, "Couldn't load the Script");
                return false;
            }
            // The script method must take nine arguments in this order: validation flag, template
            // path list or null, saved project path, then the orange, blue, red, green, purple and
            // yellow word lists.
            var parameters = new object[9];
            parameters[0] = false;
            parameters[1] = null;
            parameters[2] = savedProject;
            parameters[3] = StructVToolAssembly.OrangeWords;
            parameters[4] = StructVToolAssembly.BlueWords;
            parameters[5] = StructVToolAssembly.RedWords;
            parameters[6] = StructVToolAssembly.GreenWords;
            parameters[7] = StructVToolAssembly.PurpleWords;
            parameters[8] = StructVToolAssembly.YellowWords;
            // Templates are passed only when at least one resource is listed; an empty list leaves
            // null rather than an empty list.
            if (StructVToolAssembly.Resources != null && StructVToolAssembly.Resources.Count > 0)
            {
                parameters[1] = AssemblyTemplates();
            }
            var result = false;
            try
            {
                // Convert.ToBoolean turns a null return into false and throws for values it cannot
                // convert, which the catch reports as #007.
                result = Convert.ToBoolean(DynamicObject.GetType()
                    .InvokeMember(methodName, BindingFlags.InvokeMethod, null, DynamicObject, parameters));
                return result;
            }
            catch (Exception ex)
            {
                result = false;
                var line1 = string.Format("Exception PRECDE-PR #007 on {0}:", methodName);
                exceptions = CreateExceptionMessage(line1, ex.Message);
            }
            return result;
        }

        [MethodLog]
        [TracingInformationContracts]
        [TracingVariablesLockContract(new[] {"_sourceCode", "DynamicObject"})]
        public object ProjectValidationCodeCompiler(ref StringBuilder exceptions, string methodName)
        {
            try
            {
                var parameters = new object[9];
                parameters[0] = true;
                parameters[1] = null;
                parameters[2] = string.Empty;
                parameters[3] = StructVToolAssembly.OrangeWords;
                parameters[4] = StructVToolAssembly.BlueWords;
                parameters[5] = StructVToolAssembly.RedWords;
                parameters[6] = StructVToolAssembly.GreenWords;
                parameters[7] = StructVToolAssembly.PurpleWords;
                parameters[8] = StructVToolAssembly.YellowWords;
                if (StructVToolAssembly.Resources != null && StructVToolAssembly.Resources.Count > 0)
                {
                    parameters[1] = AssemblyTemplates();
                }
                // For Access, SetUserDbSavePath runs before the validation method, so a later
                // GetUserDbSavePath call can return the stored database path; a failure here skips
                // the validation call and reports #008.
                if (Application == EOfficeApp.Access)
                    DynamicObject.GetType()
                        .InvokeMember("SetUserDbSavePath", BindingFlags.InvokeMethod, null, DynamicObject, null);
                // The result is not converted to bool; a script returning null cannot be told
                // apart from a failure except by the exceptions builder.
                return DynamicObject.GetType()
                    .InvokeMember(methodName, BindingFlags.InvokeMethod, null, DynamicObject, parameters);
            }
            catch (Exception ex)
            {
                var line1 = string.Format("Exception CDE-PR #008 on {0}:", methodName);
                exceptions = CreateExceptionMessage(line1, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Asks the script to save its document to filePath and returns an empty builder on success
        /// or a builder with the error text. For Access the script also receives the path of a
        /// project.accdb file that must already sit in the same folder as filePath.
        /// </summary>
        [MethodLog]
        [TracingInformationContracts]
        public async Task<StringBuilder> SaveAsCodeCompiler(string filePath)
        {
            try
            {
                object[] parameters;
                if (Application == EOfficeApp.Access)
                {
                    // The database is looked for next to the target file, e.g. C:\out\result.accdb
                    // gives C:\out\project.accdb.
                    var savePath = Path.Combine(Path.GetDirectoryName(filePath), "project.accdb");
                    // Only existence is checked; the early return reports it with a plain error
                    // message rather than a numbered code.
                    if (!File.Exists(savePath))
                        return new StringBuilder("Error: Could not create the directory for the project file @ " +
                                                 savePath + " !");
                    // Access scripts take SaveAs(filePath, databasePath); all other applications
                    // take SaveAs(filePath).
                    parameters = new object[2];
                    parameters[0] = filePath;
                    parameters[1] = savePath;
                }
                else
                {
                    parameters = new object[1];
                    parameters[0] = filePath;
                }
                // Failures thrown from the script during SaveAs are turned into message #009 by
                // the catch below; a script object already dropped gives #009 as well.
                if (!await InvokeDynamicMethodAsync("SaveAs", parameters))
                    return CreateExceptionMessage("Exception SVE-PR #009:", "Couldn't load the Script");
            }
            catch (Exception ex)
            {
                var exception = new StringBuilder("Exception SVE-PR #009:");
                exception.AppendLine();
                exception.AppendLine(ex.Message);
                return exception;
            }
            // An empty builder signals success, so callers should test its length rather than
            // null.
            return new StringBuilder("");
        }

        /// <summary>
        ///     Compila el código fuente fuera de la aplicación Office del cliente.
        /// </summary>
        /// <param name="exceptions">Regresa los errores durante la compilación.</param>
        /// <returns>True si la compilación y ejecución no fue exitosa.</returns>
        [MethodLog]
        [TracingInformationContracts]
        public bool TestPreCodeCompiler(ref StringBuilder exceptions)
        {
            // Compiles the script and runs its ValidateQuestion in pre-code mode outside the
            // client's Office session, returning its Boolean result. Errors are reported as
            // PRECDE-PT #001 to #003, or appended after a COM failure.
            try
            {
                var result = false;
                var vbProvider = new VBCodeProvider();
                var comParams = new CompilerParameters();
                CompilerResults compilerRes = null;
                object[] parameters = null;
                _sourceCode = StructVToolAssembly.CodeAssembly;
                AddCommonAssemblies(ref comParams);
                if (!CheckOfficeAssemblies())
                {
                    exceptions.AppendLine(GetUnLoadMessage());
                    return false;
                }
                AddOfficeAssemblies(ref comParams);
                comParams.GenerateInMemory = true;
                compilerRes = vbProvider.CompileAssemblyFromSource(comParams, _sourceCode);
                if (CompileErrors(ref exceptions, compilerRes))
                    return false;
                // Overwrites any existing script instance without calling its close methods.
                DynamicObject = compilerRes.CompiledAssembly.CreateInstance("ObviVan.Dynamic.Validations.DynamicQuestion");
                if (DynamicObject == null)
                {
                    exceptions = CreateExceptionMessage("Exception PRECDE-PT #002", "Couldn't load the Script");
                    return false;
                }
                parameters = new object[8];
                parameters[0] = false;
                parameters[1] = null;
                parameters[2] = StructVToolAssembly.OrangeWords;
                parameters[3] = StructVToolAssembly.BlueWords;
                parameters[4] = StructVToolAssembly.RedWords;
                parameters[5] = StructVToolAssembly.GreenWords;
                parameters[6] = StructVToolAssembly.PurpleWords;
                parameters[7] = StructVToolAssembly.YellowWords;
                if (StructVToolAssembly.Resources != null && StructVToolAssembly.Resources.Count > 0)
                {
                    parameters[1] = AssemblyTemplates();
                }
                // The inner handlers catch failures of the validation call, while the outer one
                // covers compile and instance creation.
                try
                {
                    result = Convert.ToBoolean(DynamicObject.GetType()
                        .InvokeMember("ValidateQuestion", BindingFlags.InvokeMethod, null, DynamicObject,
                            parameters));
                }
                catch (COMException ex)
                {
                    // A COMException is logged and appended to the existing text, while other
                    // failures replace the builder; result stays false in both cases.
                    LoggingService.Instance.GetLogger(typeof(Compiler)).LogE(
                        "A System.Runtime.InteropService.COMException occured while running validation code. " +
                        ex.ToString(),
                        ex);
                    exceptions.AppendLine("A System.Runtime.InteropService.COMException occured while running validation code. " + ex.ToString());
                }
                catch (Exception ex)
                {
                    result = false;
                    exceptions = CreateExceptionMessage("Exception PRECDE-PT #003", ex.Message);
                }
                return result;
            }
            catch (Exception ex)
            {
                // When the caught exception wraps another, the inner message is reported, since
                // that usually names the actual cause.
                exceptions = CreateExceptionMessage("Exception PRECDE-PT #001", (ex.InnerException ?? ex).Message);
                return false;
            }
        }

        /// <summary>
        ///     Compila el código fuente dentro de la aplicación Office del cliente.
        /// </summary>
        /// <param name="exceptions">Regresa la cadena con las excepciones del código.</param>
        /// <returns>Falso si la compilación y ejecución no fue exitosa.</returns>
        [MethodLog]
        [TracingInformationContracts]
        [TracingVariablesLockContract(new[] { "DynamicObject" })]
        public object TestValidationCodeCompiler(ref StringBuilder exceptions)
        {
            // Returns null when no script exists, the same value returned after a failure, and
            // leaves exceptions unchanged.
            if (DynamicObject == null) return DynamicObject;
            try
            {
                var parameters = new object[8];
                parameters[0] = true;
                parameters[1] = null;
                parameters[2] = StructVToolAssembly.OrangeWords;
                parameters[3] = StructVToolAssembly.BlueWords;
                parameters[4] = StructVToolAssembly.RedWords;
                parameters[5] = StructVToolAssembly.GreenWords;
                parameters[6] = StructVToolAssembly.PurpleWords;
                parameters[7] = StructVToolAssembly.YellowWords;
                if (StructVToolAssembly.Resources != null && StructVToolAssembly.Resources.Count > 0)
                {
                    parameters[1] = AssemblyTemplates();
                }
                return DynamicObject.GetType()
                    .InvokeMember("ValidateQuestion", BindingFlags.InvokeMethod, null, DynamicObject, parameters);
            }
            catch (Exception ex)
            {
                // Replaces the caller's builder with #004 and the exception message; no cleanup of
                // the script instance happens here.
                exceptions = CreateExceptionMessage("Exception CDE-PT #004", ex.Message);
                return null;
            }
        }
    }
}
