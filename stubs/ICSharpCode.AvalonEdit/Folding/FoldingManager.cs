// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// Keeps the foldings of one text area's document and moves them with the edits. The
    /// plain-text area shows all the text; the foldings are kept, not drawn.
    /// </summary>
    public class FoldingManager
    {
        private readonly List<NewFolding> _foldings = new List<NewFolding>();
        private readonly TextDocument _document;

        private FoldingManager(TextArea textArea)
        {
            _document = textArea.Document;
            _document.Changed += OnDocumentChanged;
        }

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager(textArea);
        }

        public static void Uninstall(FoldingManager manager)
        {
            manager._foldings.Clear();
            manager._document.Changed -= manager.OnDocumentChanged;
        }

        /// <summary>
        /// Replaces the foldings with <paramref name="newFoldings"/> (ordered by start); foldings starting
        /// at or after <paramref name="firstErrorOffset"/> (where the strategy stopped on an error; -1 for none) are kept.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            if (firstErrorOffset < 0) firstErrorOffset = int.MaxValue;

            var updated = newFoldings.Select(f => new NewFolding(f.StartOffset, f.EndOffset)).ToList();
            updated.AddRange(_foldings.Where(f => f.StartOffset >= firstErrorOffset));

            _foldings.Clear();
            _foldings.AddRange(updated);
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            foreach (var folding in _foldings)
            {
                folding.StartOffset = e.GetNewOffset(folding.StartOffset);
                folding.EndOffset = e.GetNewOffset(folding.EndOffset);
            }
            _foldings.RemoveAll(f => f.StartOffset >= f.EndOffset);
        }
    }
}
