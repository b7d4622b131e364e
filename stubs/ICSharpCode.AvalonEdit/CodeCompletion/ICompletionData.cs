// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>One entry of a <see cref="CompletionList"/>.</summary>
    public interface ICompletionData
    {
        /// <summary>Shown left of the entry; may be null.</summary>
        ImageSource Image { get; }

        /// <summary>What the typed text is matched against.</summary>
        string Text { get; }

        /// <summary>What the list shows for the entry.</summary>
        object Content { get; }

        /// <summary>Shown as the entry's tooltip; may be null.</summary>
        object Description { get; }

        /// <summary>Among entries matching the typed text equally, the highest is selected.</summary>
        double Priority { get; }

        /// <summary>Puts the entry into the text in place of <paramref name="completionSegment"/> (the text typed since the list opened).</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }
}
