// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// A borderless window under the caret that shows a <see cref="CompletionList"/>. The keyboard
    /// stays in the text area: typing filters the list, Up/Down/PageUp/PageDown move the selection,
    /// Enter or Tab (or a click) puts the selected entry in place of the text typed since the window
    /// opened, Escape closes it. It closes by itself when the caret leaves that text or the editor
    /// loses the focus.
    /// </summary>
    public class CompletionWindow : Window
    {
        /// <summary>
        /// Page Up and Page Down move by a fixed eight entries in this stub, while AvalonEdit moves
        /// by the number of entries currently visible in the list.
        /// </summary>
        private const int PageStep = 8;
        private readonly TextArea _textArea;
        // The text that the chosen entry replaces: from the caret when the window opened to the caret now.
        private readonly int _startOffset;
        private int _endOffset;
        private bool _wasActivated;
        private bool _closed;

        public CompletionWindow(TextArea textArea)
        {
            _textArea = textArea;
            _startOffset = _endOffset = textArea.CaretIndex;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Owner = GetWindow(textArea);

            CompletionList = new CompletionList();
            Content = CompletionList;
            PlaceAtCaret();

            CompletionList.InsertionRequested += OnInsertionRequested;
            CompletionList.PreviewMouseLeftButtonUp += OnListClicked;
            Loaded += (s, e) => CompletionList.SelectItem(TypedText());
            Activated += (s, e) => _wasActivated = true;

            _textArea.PreviewKeyDown += OnTextAreaPreviewKeyDown;
            _textArea.SelectionChanged += OnTextAreaCaretMoved;
            _textArea.LostKeyboardFocus += OnTextAreaLostFocus;
            if (Owner != null)
            {
                Owner.LocationChanged += OnOwnerMoved;
                Owner.Deactivated += OnOwnerDeactivated;
            }
        }

        public CompletionList CompletionList { get; }

        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            _textArea.PreviewKeyDown -= OnTextAreaPreviewKeyDown;
            _textArea.SelectionChanged -= OnTextAreaCaretMoved;
            _textArea.LostKeyboardFocus -= OnTextAreaLostFocus;
            if (Owner != null)
            {
                Owner.LocationChanged -= OnOwnerMoved;
                Owner.Deactivated -= OnOwnerDeactivated;
                if (_wasActivated) Owner.Activate();
            }
            if (_wasActivated) _textArea.Focus();
            base.OnClosed(e);
        }

        private void PlaceAtCaret()
        {
            _textArea.UpdateLayout();
            var caret = _textArea.GetRectFromCharacterIndex(_textArea.CaretIndex);
            var source = PresentationSource.FromVisual(_textArea);
            if (caret.IsEmpty || source?.CompositionTarget == null) return;

            var screen = _textArea.PointToScreen(caret.BottomLeft);
            var position = source.CompositionTarget.TransformFromDevice.Transform(screen);
            Left = position.X;
            Top = position.Y;
        }

        private string TypedText()
        {
            string text = _textArea.Text;
            int end = Math.Min(_endOffset, text.Length);
            return _startOffset <= end ? text.Substring(_startOffset, end - _startOffset) : string.Empty;
        }

        private void OnInsertionRequested(object sender, EventArgs e)
        {
            var item = CompletionList.SelectedItem as ICompletionData;
            int end = Math.Min(_endOffset, _textArea.Document.TextLength);
            Close();
            if (item != null && _startOffset <= end) item.Complete(_textArea, new TextSegment(_startOffset, end - _startOffset), e);
        }

        private void OnListClicked(object sender, MouseButtonEventArgs e)
        {
            var container = ItemsControl.ContainerFromElement(CompletionList, e.OriginalSource as DependencyObject);
            if (container == null) return;
            CompletionList.SelectedItem = CompletionList.ItemContainerGenerator.ItemFromContainer(container);
            CompletionList.RequestInsertion(e);
        }

        private void OnTextAreaPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    CompletionList.MoveSelection(1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    CompletionList.MoveSelection(-1);
                    e.Handled = true;
                    break;
                case Key.PageDown:
                    CompletionList.MoveSelection(PageStep);
                    e.Handled = true;
                    break;
                case Key.PageUp:
                    CompletionList.MoveSelection(-PageStep);
                    e.Handled = true;
                    break;
                case Key.Enter:
                case Key.Tab:
                    // With nothing selected the key does its normal work in the text.
                    if (CompletionList.SelectedItem == null)
                    {
                        Close();
                        break;
                    }
                    CompletionList.RequestInsertion(e);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    Close();
                    e.Handled = true;
                    break;
            }
        }

        private void OnTextAreaCaretMoved(object sender, RoutedEventArgs e)
        {
            int caret = _textArea.CaretIndex;
            if (caret < _startOffset)
            {
                Close();
                return;
            }
            _endOffset = caret;
            CompletionList.SelectItem(TypedText());
        }

        private void OnTextAreaLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var target = e.NewFocus as DependencyObject;
            if (target == null || GetWindow(target) != this) Close();
        }

        private void OnOwnerMoved(object sender, EventArgs e)
        {
            Close();
        }

        private void OnOwnerDeactivated(object sender, EventArgs e)
        {
            // Clicking this window deactivates the owner too; only another window closes the list.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (!_closed && !IsActive) Close();
            }));
        }
    }
}
