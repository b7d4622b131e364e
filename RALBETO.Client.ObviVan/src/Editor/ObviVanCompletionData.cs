using System;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace RALBETO.Client.ObviVan.Editor
{
    /// <summary>
    /// One word of the code editor's completion list (opened on "."); choosing it replaces the
    /// typed part with the word.
    /// </summary>
    public class ObviVanCompletionData : ICompletionData
    {
        public ObviVanCompletionData(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, Text);
        }
    }
}
