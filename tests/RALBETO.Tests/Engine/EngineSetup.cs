using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Models.Interfaces;
using RALBETO.VC.Engine.Dynamic.Code;
using Xunit;

namespace RALBETO.Tests.Engine
{
    /// <summary>
    /// What the engine needs on this machine: stubs/ on PATH (vbnc hands Mono's VBCodeProvider on
    /// to Roslyn's VB compiler), windir at the PIA stand-ins laid out by the stubs/Office build
    /// (stubs/Office/bin/windir), MONO_IOMAP=all in the environment the test run starts with (it
    /// cannot be set from inside), and the templates root in a scratch folder.
    /// </summary>
    public sealed class EngineSetup : IDisposable
    {
        public EngineSetup()
        {
            if (Type.GetType("Mono.Runtime") != null && Environment.GetEnvironmentVariable("MONO_IOMAP") != "all")
                throw new InvalidOperationException("start the test run with MONO_IOMAP=all: the PIA paths use backslashes");
            var repo = RepoRoot();
            Windir = Path.Combine(repo, "stubs", "Office", "bin", "windir");
            Environment.SetEnvironmentVariable("windir", Windir);
            Environment.SetEnvironmentVariable("PATH",
                Path.Combine(repo, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Root = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
            ClientPaths.Instance.SetUserSelectedDocumentsPath(Path.Combine(Root, "docs"));
            ClientPaths.Instance.SetUserSelectedSavedProjectsPath(Path.Combine(Root, "saved"));
            Directory.CreateDirectory(ClientPaths.Instance.MySampleDocumentsRoot);
            Directory.CreateDirectory(ClientPaths.Instance.MySavedProjectsRoot);
        }

        public string Windir { get; }

        public string Root { get; }

        /// <summary>Writes a template into the templates root; a document is plain text for the stand-ins.</summary>
        public string Template(string name, string text)
        {
            var path = Path.Combine(ClientPaths.Instance.MySampleDocumentsRoot, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The question's VToolAssembly as Factory.CreateQuestionAssembly builds it. That method reads
        /// ClientSettings.CurrentLanguagePrefix, which touches WPF's Application and cannot run
        /// under Mono, so the language is given here.
        /// </summary>
        public static VToolAssembly QuestionAssembly(IQuestion question)
        {
            return new VToolAssembly(question.Script, question.OfficeApp, question.Version, question.SampleDocs,
                                     "en", question.SampleDocsFolder)
                   {
                       OrangeWords = question.OrangeWords,
                       BlueWords = question.BlueWords,
                       RedWords = question.RedWords,
                       GreenWords = question.GreenWords,
                       PurpleWords = question.PurpleWords,
                       YellowWords = question.YellowWords
                   };
        }

        public static IQuestion Question(string app, int version, string script, params string[] templates)
        {
            var docs = new XElement("sampleDocs");
            foreach (var t in templates)
                docs.Add(new XElement("doc", new XAttribute("Resource", t)));
            return new Question(7, app, version, "Question 7", "ObviVanTemplates", docs, script);
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        private static string RepoRoot([CallerFilePath] string file = "")
        {
            // <repo>/tests/RALBETO.Tests/Engine/EngineSetup.cs
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", ".."));
        }
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineSetup>
    {
    }
}
