/*
 * Builds a scratch home folder laid out as Mono's current-user registry. It holds an old ObviVan
 * profile with a child key and an empty Outlook 14.0 setup key, plus a source folder with a
 * profile file and a mail store. A small program is compiled with CodeDOM against the engine DLLs
 * and run under mono with HOME and MONO_PATH set, so PreparingOutlook works on that registry.
 * Afterwards the old profile must be gone, the store copied as Mail.pst, the .prf written beside
 * it with the store's path, and ImportPRF pointing at that .prf.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.CSharp;
using Xunit;

namespace RALBETO.Tests.Outlook
{
    // VToolAssembly.PreparingOutlook writes HKCU, which Mono keeps under $HOME/.mono/registry and
    // reads HOME once per process: so it runs in a small program started here with HOME at a scratch folder.
    public class ProfilePreparationTests
    {
        /// <summary>
        /// Passes its four command-line arguments straight to PreparingOutlook; asking for Outlook
        /// 2010 is why the setup key below sits under 14.0.
        /// </summary>
        private const string Program =
            "class P { static void Main(string[] a) {\n" +
            "  new RALBETO.VC.Engine.Dynamic.Code.VToolAssembly(\"Return True\", RALBETO.Client.Models.Enum.EOfficeApp.Outlook, 2010,\n" +
            "      new System.Collections.Generic.List<string>(), \"en\", \"ObviVanTemplates\").PreparingOutlook(a[0], a[1], a[2], a[3]);\n" +
            "} }";

        [Fact]
        public void AnOldProfileWithChildKeysIsReplacedAndTheMailStoreCopied()
        {
            var root = Path.Combine(Path.GetTempPath(), "ralbeto-prep-" + Guid.NewGuid().ToString("N"));
            var user = Path.Combine(root, "home", ".mono", "registry", "CurrentUser", "software", "microsoft");
            var profiles = Path.Combine(user, "windows nt", "currentversion", "windows messaging subsystem", "profiles");
            var setup = Path.Combine(user, "office", "14.0", "outlook", "setup");
            // The child key makes the old profile more than an empty key, so removing it must take
            // its subkeys too.
            Directory.CreateDirectory(Path.Combine(profiles, "obvivan", "9375cff0413111d3b88a00104b2a6676"));
            // Mono keeps key names in lower case; the link gives the key Windows' case-preserving name.
            Process.Start("ln", $"-s obvivan \"{Path.Combine(profiles, "ObviVan")}\"").WaitForExit();
            Directory.CreateDirectory(setup);
            var source = Directory.CreateDirectory(Path.Combine(root, "source")).FullName;
            var final = Directory.CreateDirectory(Path.Combine(root, "final")).FullName;
            // The test expects this file to come back as ObviVan.prf, with a
            // PathAndFilenameToPersonalFolders line that holds the copied store's path.
            File.WriteAllText(Path.Combine(source, "ObviVan"), "[Service2]\nPathAndFilenameToPersonalFoldersDorreLor=\n");
            File.WriteAllText(Path.Combine(source, "Mail"), "mail store");

            var exe = Path.Combine(root, "prepare.exe");
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var options = new CompilerParameters(new[] { "System.dll", Path.Combine(bin, "RALBETO.VC.Engine.dll"), Path.Combine(bin, "RALBETO.Client.Models.dll") }, exe)
                          {
                              GenerateExecutable = true
                          };
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options, Program);
            Assert.False(compiled.Errors.HasErrors, string.Join("\n", compiled.Errors.Cast<CompilerError>()));
            // The arguments are, in order: profile name, mail store name, source folder, final
            // folder.
            var info = new ProcessStartInfo("mono", $"\"{exe}\" ObviVan Mail \"{source}\" \"{final}\"") { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
            // MONO_PATH lets mono find the engine and models DLLs, which stay in the test's bin
            // folder rather than beside prepare.exe.
            info.EnvironmentVariables["MONO_PATH"] = bin;
            using (var process = Process.Start(info))
                Assert.True(process.WaitForExit(60000));

            Assert.False(Directory.Exists(Path.Combine(profiles, "obvivan")));
            Assert.Equal("mail store", File.ReadAllText(Path.Combine(final, "Mail.pst")));
            Assert.Contains("PathAndFilenameToPersonalFolders=" + Path.Combine(final, "Mail.pst"), File.ReadAllText(Path.Combine(final, "ObviVan.prf")));
            Assert.Equal(Path.Combine(final, "ObviVan.prf"),
                         XElement.Load(Path.Combine(setup, "values.xml")).Elements("value").Single(v => (string)v.Attribute("name") == "ImportPRF").Value);
        }
    }
}
