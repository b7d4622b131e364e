// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation
{
    /// <summary>Gives a line the same indentation as the line above it.</summary>
    public class DefaultIndentationStrategy : IIndentationStrategy
    {
        public virtual void IndentLine(TextDocument document, DocumentLine line)
        {
            if (line.LineNumber < 2) return;

            var previous = document.GetLineByNumber(line.LineNumber - 1);
            SetIndentation(document, line, document.GetIndentation(previous));
        }

        /// <summary>Replaces the leading spaces and tabs of <paramref name="line"/> with <paramref name="indentation"/>.</summary>
        protected static void SetIndentation(TextDocument document, DocumentLine line, string indentation)
        {
            var current = document.GetIndentation(line);
            if (current != indentation) document.Replace(line.Offset, current.Length, indentation);
        }
    }
}
