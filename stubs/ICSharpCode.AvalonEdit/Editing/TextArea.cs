// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// The editing surface of a <see cref="TextEditor"/>: a plain-text TextBox kept in step with its
    /// <see cref="TextDocument"/>. It raises <see cref="TextEntering"/> before typed text goes in and
    /// <see cref="TextEntered"/> after, and indents each new line through <see cref="IndentationStrategy"/>.
    /// </summary>
    public class TextArea : TextBox
    {
        private bool _syncing;
        private int _inputVersion = -1;
        private int _keyVersion;

        public TextArea()
        {
            Document = new TextDocument();
            Document.Changed += OnDocumentChanged;

            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            BorderThickness = new Thickness(0);
            Padding = new Thickness(0);

            // The TextBox handles typed text and Enter itself, so these run with the handled events.
            AddHandler(TextInputEvent, new TextCompositionEventHandler(OnTextInputDone), true);
            AddHandler(KeyDownEvent, new KeyEventHandler(OnKeyDownDone), true);
        }

        /// <summary>Raised before typed text is inserted; handling it keeps the text out.</summary>
        public event TextCompositionEventHandler TextEntering;

        /// <summary>Raised after typed text was inserted.</summary>
        public event TextCompositionEventHandler TextEntered;

        public TextDocument Document { get; }

        public TextEditorOptions Options { get; } = new TextEditorOptions();

        /// <summary>Indents the line that Enter starts; null leaves new lines unindented.</summary>
        public IIndentationStrategy IndentationStrategy { get; set; } = new DefaultIndentationStrategy();

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            if (e.Handled || e.Text.Length == 0)
            {
                _inputVersion = -1;
                return;
            }

            TextEntering?.Invoke(this, e);
            _inputVersion = e.Handled ? -1 : Document.Version;
        }

        private void OnTextInputDone(object sender, TextCompositionEventArgs e)
        {
            bool inserted = _inputVersion >= 0 && Document.Version != _inputVersion;
            _inputVersion = -1;
            if (inserted) TextEntered?.Invoke(this, e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            _keyVersion = Document.Version;
            base.OnPreviewKeyDown(e);
        }

        private void OnKeyDownDone(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter || IsReadOnly || IndentationStrategy == null || Document.Version == _keyVersion) return;

            // Only when the key really started a new line at the caret.
            int caret = CaretIndex;
            if (caret == 0 || caret > Document.TextLength) return;
            char before = Document.GetCharAt(caret - 1);
            if (before != '\n' && before != '\r') return;

            IndentationStrategy.IndentLine(Document, Document.GetLineByOffset(caret));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!_syncing)
            {
                // Hands the edit on to the document as one change covering the part that differs.
                string oldText = Document.Text;
                string newText = Text;
                int start = 0;
                int common = Math.Min(oldText.Length, newText.Length);
                while (start < common && oldText[start] == newText[start]) start++;
                int oldEnd = oldText.Length, newEnd = newText.Length;
                while (oldEnd > start && newEnd > start && oldText[oldEnd - 1] == newText[newEnd - 1])
                {
                    oldEnd--;
                    newEnd--;
                }

                _syncing = true;
                try
                {
                    Document.Replace(start, oldEnd - start, newText.Substring(start, newEnd - start));
                }
                finally
                {
                    _syncing = false;
                }
            }
            base.OnTextChanged(e);
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            if (_syncing) return;

            // A change made through the document: show it and move the selection along with the text.
            int selectionStart = e.GetNewOffset(SelectionStart);
            int selectionEnd = e.GetNewOffset(SelectionStart + SelectionLength);
            _syncing = true;
            try
            {
                Text = Document.Text;
            }
            finally
            {
                _syncing = false;
            }
            Select(selectionStart, Math.Max(0, selectionEnd - selectionStart));
        }
    }
}
