// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// Keeps the foldings of one text area's document (and whether each is folded) and moves them
    /// with the edits. The plain-text area shows all the text; the foldings are kept, not drawn.
    /// </summary>
    public class FoldingManager
    {
        private readonly List<FoldingSection> _foldings = new List<FoldingSection>();

        private FoldingManager(TextArea textArea)
        {
            TextArea = textArea;
            Document = textArea.Document;
            Document.Changed += OnDocumentChanged;
        }

        public TextArea TextArea { get; }

        public TextDocument Document { get; }

        public IEnumerable<FoldingSection> AllFoldings => _foldings.AsReadOnly();

        public static FoldingManager Install(TextArea textArea)
        {
            if (textArea == null) throw new ArgumentNullException(nameof(textArea));
            return new FoldingManager(textArea);
        }

        public static void Uninstall(FoldingManager manager)
        {
            if (manager == null) throw new ArgumentNullException(nameof(manager));
            manager.Clear();
            manager.Document.Changed -= manager.OnDocumentChanged;
        }

        public FoldingSection CreateFolding(int startOffset, int endOffset)
        {
            if (startOffset >= endOffset) throw new ArgumentException("startOffset must be less than endOffset");
            var section = new FoldingSection(startOffset, endOffset);
            _foldings.Add(section);
            _foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return section;
        }

        public void RemoveFolding(FoldingSection section)
        {
            _foldings.Remove(section);
        }

        public void Clear()
        {
            _foldings.Clear();
        }

        /// <summary>
        /// Replaces the foldings with <paramref name="newFoldings"/>. A folding that was there already
        /// (same offsets) keeps its folded state; foldings starting at or after
        /// <paramref name="firstErrorOffset"/> (where the strategy stopped on an error; -1 for none) are kept.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            if (newFoldings == null) throw new ArgumentNullException(nameof(newFoldings));
            if (firstErrorOffset < 0) firstErrorOffset = int.MaxValue;

            var updated = new List<FoldingSection>();
            foreach (var folding in newFoldings)
            {
                if (folding.StartOffset >= folding.EndOffset) continue;
                var section = _foldings.FirstOrDefault(f => f.StartOffset == folding.StartOffset && f.EndOffset == folding.EndOffset && !updated.Contains(f))
                              ?? new FoldingSection(folding.StartOffset, folding.EndOffset) { IsFolded = folding.DefaultClosed };
                section.Title = folding.Name;
                updated.Add(section);
            }
            updated.AddRange(_foldings.Where(f => f.StartOffset >= firstErrorOffset && !updated.Contains(f)));

            _foldings.Clear();
            _foldings.AddRange(updated.OrderBy(f => f.StartOffset));
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            foreach (var section in _foldings)
            {
                section.StartOffset = e.GetNewOffset(section.StartOffset);
                section.EndOffset = e.GetNewOffset(section.EndOffset);
            }
            _foldings.RemoveAll(f => f.StartOffset >= f.EndOffset);
        }
    }
}
