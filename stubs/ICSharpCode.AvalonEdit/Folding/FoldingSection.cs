// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>A folding kept by a <see cref="FoldingManager"/>; its offsets follow the edits of the document.</summary>
    public sealed class FoldingSection
    {
        internal FoldingSection(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; internal set; }

        public int EndOffset { get; internal set; }

        public string Title { get; set; }

        public bool IsFolded { get; set; }
    }
}
