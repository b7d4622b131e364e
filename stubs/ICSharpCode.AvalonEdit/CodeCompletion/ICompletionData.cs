// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>One entry of a <see cref="CompletionList"/>.</summary>
    public interface ICompletionData
    {
        /// <summary>What the list shows and the typed text is matched against.</summary>
        string Text { get; }

        /// <summary>Puts the entry into the text in place of <paramref name="completionSegment"/> (the text typed since the list opened).</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }
}
