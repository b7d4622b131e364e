// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A named syntax highlighting, as the editor and the highlighting manager hold it.</summary>
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }
}
