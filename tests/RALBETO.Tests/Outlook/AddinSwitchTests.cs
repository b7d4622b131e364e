/*
 * Exercises the two Outlook add-in programs as separate Mono processes against a throwaway
 * registry. Mono stores each registry key as a folder holding a values.xml file.
 * MONO_REGISTRY_PATH points the child process at the folder that NewRegistry built. Each test
 * builds its registry, starts one program with Run, and reads LoadBehavior back from the XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace RALBETO.Tests.Outlook
{
    // Runs PrepOutlook3264Changing and PrepOutlook3264Restore as their users do (a process under Mono) against a registry folder made here.
    public class AddinSwitchTests
    {
        private static string AddinsDir(string registry) =>
            Path.Combine(registry, "LocalMachine", "software", "microsoft", "office", "outlook", "addins");

        private static string NewRegistry(int? connectorLoadBehavior)
        {
            // A fresh folder for each call, so tests never see each other's keys; only the
            // software key exists until add-in keys are written.
            var registry = Path.Combine(Path.GetTempPath(), "ralbeto-reg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(registry, "LocalMachine", "software"));
            if (connectorLoadBehavior.HasValue)
            {
                // The connector key gets the given value; other.addin always gets 3, which shows
                // whether the program leaves other add-ins alone.
                WriteLoadBehavior(Path.Combine(AddinsDir(registry), "msncon.addin.1"), connectorLoadBehavior.Value);
                WriteLoadBehavior(Path.Combine(AddinsDir(registry), "other.addin"), 3);
                // Mono keeps key names in lower case; the link gives the key Windows' case-preserving name.
                Process.Start("ln", $"-s msncon.addin.1 \"{Path.Combine(AddinsDir(registry), "MSNCON.Addin.1")}\"").WaitForExit();
            }
            return registry;
        }

        private static void WriteLoadBehavior(string keyDir, int value)
        {
            Directory.CreateDirectory(keyDir);
            // Holds one int value named LoadBehavior, in the values.xml layout that the programs
            // read through Mono.
            File.WriteAllText(Path.Combine(keyDir, "values.xml"),
                $"<values>\n<value name=\"LoadBehavior\"\ntype=\"int\">{value}</value>\n</values>");
        }

        /// <summary>
        /// Single fails the test if the key has no LoadBehavior value or more than one.
        /// </summary>
        private static string ReadLoadBehavior(string registry, string key) =>
            XElement.Load(Path.Combine(AddinsDir(registry), key, "values.xml"))
                .Elements("value").Single(v => (string)v.Attribute("name") == "LoadBehavior").Value;

        private static int Run(string program, string registry)
        {
            // UseShellExecute must be false for the EnvironmentVariables below to reach the child
            // process.
            var info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program + ".exe"))
            {
                UseShellExecute = false
            };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var process = Process.Start(info))
            {
                // The wait result is not checked; if the program is still running after a minute,
                // reading ExitCode throws and the test fails.
                process.WaitForExit(60000);
                return process.ExitCode;
            }
        }

        [Fact]
        public void ChangingTurnsTheConnectorOffAndLeavesOtherAddins()
        {
            // The connector starts on, at 3, and must read 0 after the run.
            var registry = NewRegistry(3);

            Assert.Equal(0, Run("PrepOutlook3264Changing", registry));
            Assert.Equal("0", ReadLoadBehavior(registry, "msncon.addin.1"));
            Assert.Equal("3", ReadLoadBehavior(registry, "other.addin"));
        }

        [Fact]
        public void RestoreTurnsTheConnectorBackOn()
        {
            // The connector starts off, at 0, and the restore must write 3 back.
            var registry = NewRegistry(0);

            Assert.Equal(0, Run("PrepOutlook3264Restore", registry));
            Assert.Equal("3", ReadLoadBehavior(registry, "msncon.addin.1"));
        }

        [Theory]
        [InlineData("PrepOutlook3264Changing")]
        [InlineData("PrepOutlook3264Restore")]
        public void WithoutAddinsKeyTheProgramEndsQuietlyAndWritesNothing(string program)
        {
            // No add-in keys at all: the program must still exit with 0 and must not create the
            // microsoft key.
            var registry = NewRegistry(null);

            Assert.Equal(0, Run(program, registry));
            Assert.False(Directory.Exists(Path.Combine(registry, "LocalMachine", "software", "microsoft")));
        }
    }
}
