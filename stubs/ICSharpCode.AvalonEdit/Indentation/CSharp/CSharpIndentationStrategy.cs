// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation.CSharp
{
    /// <summary>
    /// Brace-based indentation: one level deeper after a line ending with "{", one level less for a
    /// line starting with "}". A level is <see cref="TextEditorOptions.IndentationString"/>.
    /// </summary>
    public class CSharpIndentationStrategy : DefaultIndentationStrategy
    {
        private readonly TextEditorOptions _options;

        public CSharpIndentationStrategy(TextEditorOptions options)
        {
            _options = options;
        }

        public override void IndentLine(TextDocument document, DocumentLine line)
        {

            // The nearest line above with text sets the base indentation.
            DocumentLine previous = null;
            for (int number = line.LineNumber - 1; number >= 1 && previous == null; number--)
            {
                var candidate = document.GetLineByNumber(number);
                if (document.GetText(candidate).Trim().Length > 0) previous = candidate;
            }
            if (previous == null) return;

            string level = _options.IndentationString;
            string indentation = document.GetIndentation(previous);
            if (document.GetText(previous).TrimEnd().EndsWith("{", StringComparison.Ordinal)) indentation += level;
            if (document.GetText(line).TrimStart().StartsWith("}", StringComparison.Ordinal))
            {
                if (indentation.EndsWith(level, StringComparison.Ordinal)) indentation = indentation.Substring(0, indentation.Length - level.Length);
                else if (indentation.Length > 0) indentation = indentation.Substring(0, indentation.Length - 1);
            }
            SetIndentation(document, line, indentation);
        }
    }
}
