// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A range of text: <see cref="Offset"/> and <see cref="Length"/> in the document.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
    }

    internal sealed class TextSegment : ISegment
    {
        public TextSegment(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }
        public int Length { get; }
    }

    /// <summary>One change of the document: <see cref="RemovalLength"/> characters at <see cref="Offset"/> became <see cref="InsertedText"/>.</summary>
    internal sealed class DocumentChangeEventArgs : System.EventArgs
    {
        public DocumentChangeEventArgs(int offset, int removalLength, string insertedText)
        {
            Offset = offset;
            RemovalLength = removalLength;
            InsertedText = insertedText;
        }

        public int Offset { get; }
        public int RemovalLength { get; }
        public string InsertedText { get; }

        /// <summary>Where a position before the change is after it (a position inside the removed text goes to the end of the inserted one).</summary>
        public int GetNewOffset(int offset)
        {
            if (offset < Offset) return offset;
            if (offset >= Offset + RemovalLength) return offset + InsertedText.Length - RemovalLength;
            return Offset + InsertedText.Length;
        }
    }
}
