// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>
    /// The registry of highlighting definitions, by name and by file extension, in the order they
    /// were registered. <see cref="Instance"/> starts with the built-in languages.
    /// </summary>
    public class HighlightingManager
    {
        private readonly ObservableCollection<IHighlightingDefinition> _definitions = new ObservableCollection<IHighlightingDefinition>();
        private readonly Dictionary<string, IHighlightingDefinition> _byName = new Dictionary<string, IHighlightingDefinition>();
        private readonly Dictionary<string, IHighlightingDefinition> _byExtension = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        public HighlightingManager()
        {
            HighlightingDefinitions = new ReadOnlyObservableCollection<IHighlightingDefinition>(_definitions);
        }

        public static HighlightingManager Instance { get; } = CreateWithBuiltIns();

        public ReadOnlyObservableCollection<IHighlightingDefinition> HighlightingDefinitions { get; }

        public IHighlightingDefinition GetDefinition(string name)
        {
            IHighlightingDefinition definition;
            return name != null && _byName.TryGetValue(name, out definition) ? definition : null;
        }

        public IHighlightingDefinition GetDefinitionByExtension(string extension)
        {
            IHighlightingDefinition definition;
            return extension != null && _byExtension.TryGetValue(extension, out definition) ? definition : null;
        }

        /// <summary>Adds a definition, or replaces the one registered under the same name.</summary>
        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (highlighting == null) throw new ArgumentNullException(nameof(highlighting));

            IHighlightingDefinition old;
            if (_byName.TryGetValue(name, out old)) _definitions[_definitions.IndexOf(old)] = highlighting;
            else _definitions.Add(highlighting);
            _byName[name] = highlighting;
            foreach (var extension in extensions ?? new string[0]) _byExtension[extension] = highlighting;
        }

        private static HighlightingManager CreateWithBuiltIns()
        {
            var manager = new HighlightingManager();
            // The code editor picks its language by position (item 14 is VB, the language of the scripts).
            manager.Register("XmlDoc");
            manager.Register("C#", ".cs");
            manager.Register("JavaScript", ".js");
            manager.Register("HTML", ".htm", ".html");
            manager.Register("ASP/XHTML", ".asp", ".aspx", ".asax", ".asmx", ".ascx", ".master");
            manager.Register("Boo", ".boo");
            manager.Register("Coco", ".atg");
            manager.Register("CSS", ".css");
            manager.Register("C++", ".c", ".h", ".cc", ".cpp", ".hpp");
            manager.Register("Java", ".java");
            manager.Register("Patch", ".patch", ".diff");
            manager.Register("PowerShell", ".ps1", ".psm1", ".psd1");
            manager.Register("PHP", ".php");
            manager.Register("TeX", ".tex");
            manager.Register("VB", ".vb");
            manager.Register("XML", ".xml", ".xsl", ".xslt", ".xsd", ".xaml", ".config", ".csproj", ".vbproj");
            manager.Register("MarkDown", ".md");
            return manager;
        }

        private void Register(string name, params string[] extensions)
        {
            RegisterHighlighting(name, extensions, new NamedHighlighting(name));
        }

        /// <summary>A built-in language: its name (shown in lists through ToString).</summary>
        private sealed class NamedHighlighting : IHighlightingDefinition
        {
            public NamedHighlighting(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
