// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System.Collections.ObjectModel;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>The built-in highlighting definitions, in the order the editor's list shows them.</summary>
    public class HighlightingManager
    {
        private HighlightingManager()
        {
            // The code editor picks its language by position (item 14 is VB, the language of the scripts).
            HighlightingDefinitions = new[]
            {
                "XmlDoc", "C#", "JavaScript", "HTML", "ASP/XHTML", "Boo", "Coco", "CSS", "C++", "Java",
                "Patch", "PowerShell", "PHP", "TeX", "VB", "XML", "MarkDown"
            }.Select(name => (IHighlightingDefinition)new NamedHighlighting(name)).ToList().AsReadOnly();
        }

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        public ReadOnlyCollection<IHighlightingDefinition> HighlightingDefinitions { get; }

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
