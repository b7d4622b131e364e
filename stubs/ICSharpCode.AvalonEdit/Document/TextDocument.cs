// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The text of an editor, with line lookup. Every change goes through <see cref="Replace(int,int,string)"/>.
    /// </summary>
    public sealed class TextDocument
    {
        private string _text = string.Empty;
        private List<int> _lineStarts;

        /// <summary>Raised after every change.</summary>
        public event EventHandler TextChanged;

        /// <summary>Raised after every change, with what changed (for the views and the folding manager).</summary>
        internal event EventHandler<DocumentChangeEventArgs> Changed;

        /// <summary>Counts the changes, so callers can tell whether something changed in between.</summary>
        internal int Version { get; private set; }

        public string Text
        {
            get { return _text; }
            set { Replace(0, _text.Length, value ?? string.Empty); }
        }

        public int TextLength => _text.Length;

        public int LineCount => LineStarts.Count;

        private List<int> LineStarts
        {
            get
            {
                if (_lineStarts != null) return _lineStarts;
                _lineStarts = new List<int> { 0 };
                for (int i = 0; i < _text.Length; i++)
                {
                    if (_text[i] == '\r' && i + 1 < _text.Length && _text[i + 1] == '\n') i++;
                    if (_text[i] == '\r' || _text[i] == '\n') _lineStarts.Add(i + 1);
                }
                return _lineStarts;
            }
        }

        public char GetCharAt(int offset)
        {
            return _text[offset];
        }

        public string GetText(ISegment segment)
        {
            return _text.Substring(segment.Offset, segment.Length);
        }

        public void Replace(ISegment segment, string text)
        {
            Replace(segment.Offset, segment.Length, text);
        }

        public void Replace(int offset, int length, string text)
        {
            _text = _text.Substring(0, offset) + text + _text.Substring(offset + length);
            _lineStarts = null;
            Version++;

            Changed?.Invoke(this, new DocumentChangeEventArgs(offset, length, text));
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The line with the 1-based <paramref name="number"/>.</summary>
        public DocumentLine GetLineByNumber(int number)
        {
            var starts = LineStarts;
            int offset = starts[number - 1];
            int next = number < starts.Count ? starts[number] : _text.Length;
            int delimiter = 0;
            if (number < starts.Count)
                delimiter = next - 2 >= offset && _text[next - 1] == '\n' && _text[next - 2] == '\r' ? 2 : 1;
            return new DocumentLine(number, offset, next - offset - delimiter);
        }

        /// <summary>The line that holds <paramref name="offset"/> (an offset on a delimiter belongs to its line).</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            int index = LineStarts.BinarySearch(offset);
            return GetLineByNumber(index >= 0 ? index + 1 : ~index);
        }

        /// <summary>The offset of the 1-based <paramref name="line"/> and <paramref name="column"/>, kept inside the line.</summary>
        public int GetOffset(int line, int column)
        {
            var documentLine = GetLineByNumber(Math.Max(1, Math.Min(line, LineCount)));
            return documentLine.Offset + Math.Max(0, Math.Min(column - 1, documentLine.Length));
        }

        /// <summary>The spaces and tabs at the start of <paramref name="line"/>.</summary>
        internal string GetIndentation(DocumentLine line)
        {
            int end = line.Offset;
            while (end < line.EndOffset && (_text[end] == ' ' || _text[end] == '\t')) end++;
            return _text.Substring(line.Offset, end - line.Offset);
        }
    }
}
