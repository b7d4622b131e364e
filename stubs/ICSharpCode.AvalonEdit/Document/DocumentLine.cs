// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// One line of a <see cref="TextDocument"/> as it was when the line was asked for
    /// (<see cref="Length"/> leaves out the line delimiter).
    /// </summary>
    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        /// <summary>1-based.</summary>
        public int LineNumber { get; }
        public int Offset { get; }
        public int Length { get; }
        public int EndOffset => Offset + Length;
    }
}
