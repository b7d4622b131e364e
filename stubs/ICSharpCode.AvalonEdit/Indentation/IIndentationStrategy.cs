// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation
{
    /// <summary>Sets the indentation of a line; the text area calls it for each line that Enter starts.</summary>
    public interface IIndentationStrategy
    {
        void IndentLine(TextDocument document, DocumentLine line);
    }
}
