using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace RALBETO.Client.ObviVan.Editor
{
    /// <summary>
    /// Folds each { ... } block that spans more than one line (C#, C++, PHP and Java highlighting
    /// in the code editor).
    /// </summary>
    public class BraceFoldingStrategy
    {
        private const char OpeningBrace = '{';
        private const char ClosingBrace = '}';

        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            manager.UpdateFoldings(CreateNewFoldings(document.Text), -1);
        }

        /// <summary>
        /// Pairs the braces with a stack; an unmatched closing brace is ignored. The result is
        /// ordered by start offset, as the folding manager requires.
        /// </summary>
        private static IEnumerable<NewFolding> CreateNewFoldings(string text)
        {
            var newFoldings = new List<NewFolding>();
            var startOffsets = new Stack<int>();
            var lastNewLineOffset = 0;

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == OpeningBrace)
                {
                    startOffsets.Push(i);
                }
                else if (c == ClosingBrace && startOffsets.Count > 0)
                {
                    var startOffset = startOffsets.Pop();
                    // Only blocks whose closing brace is on a later line than the opening one fold.
                    if (startOffset < lastNewLineOffset)
                        newFoldings.Add(new NewFolding(startOffset, i + 1));
                }
                else if (c == '\n' || c == '\r')
                {
                    lastNewLineOffset = i;
                }
            }

            newFoldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return newFoldings;
        }
    }
}
