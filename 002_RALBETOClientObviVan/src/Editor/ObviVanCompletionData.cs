using System;
using System.Windows.Media;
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

        public ImageSource Image
        {
            get { return null; }
        }

        public string Text { get; private set; }

        public object Content
        {
            get { return Text; }
        }

        public object Description
        {
            get { return Text; }
        }

        public double Priority
        {
            get { return 0; }
        }

        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, Text);
        }
    }
}
