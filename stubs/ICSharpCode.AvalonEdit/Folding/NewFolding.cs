// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>A folding found by a folding strategy, handed to <see cref="FoldingManager.UpdateFoldings"/>.</summary>
    public class NewFolding
    {
        public NewFolding(int start, int end)
        {
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }
    }
}
