// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>A folding found by a folding strategy, handed to <see cref="FoldingManager.UpdateFoldings"/>.</summary>
    public class NewFolding
    {
        public NewFolding()
        {
        }

        public NewFolding(int start, int end)
        {
            if (start > end) throw new ArgumentException("'start' must be less than 'end'");
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }

        /// <summary>The text shown for the folding when it is folded.</summary>
        public string Name { get; set; }

        /// <summary>Whether a folding that is new starts folded.</summary>
        public bool DefaultClosed { get; set; }
    }
}
