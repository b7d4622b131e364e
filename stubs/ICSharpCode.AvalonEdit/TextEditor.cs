// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A plain-text code editor: a line-number margin beside a <see cref="TextArea"/>, with the tab,
    /// line-end and column-ruler marks of <see cref="Options"/> drawn over the text. The chosen
    /// <see cref="SyntaxHighlighting"/> is kept but the text is drawn in one colour.
    /// </summary>
    public class TextEditor : Control
    {
        public static readonly DependencyProperty ShowLineNumbersProperty = DependencyProperty.Register(
            nameof(ShowLineNumbers), typeof(bool), typeof(TextEditor), new FrameworkPropertyMetadata(false, OnShowLineNumbersChanged));

        public static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register(
            nameof(SyntaxHighlighting), typeof(IHighlightingDefinition), typeof(TextEditor), new FrameworkPropertyMetadata(null));

        private readonly Grid _root;
        private readonly ScrollViewer _gutter;
        private readonly TextBlock _lineNumbers;
        private readonly MarkLayer _marks;
        private int _numberedLines;

        static TextEditor()
        {
            FocusableProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(false));
            IsTabStopProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(false));
        }

        public TextEditor()
        {
            TextArea = new TextArea();
            _lineNumbers = new TextBlock
            {
                Foreground = Brushes.Gray,
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(4, 0, 6, SystemParameters.HorizontalScrollBarHeight)
            };
            _gutter = new ScrollViewer
            {
                Content = _lineNumbers,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Focusable = false,
                IsHitTestVisible = false,
                Visibility = Visibility.Collapsed
            };
            _marks = new MarkLayer(TextArea);

            _root = new Grid();
            _root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _root.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(TextArea, 1);
            Grid.SetColumn(_marks, 1);
            _root.Children.Add(_gutter);
            _root.Children.Add(TextArea);
            _root.Children.Add(_marks);
            AddVisualChild(_root);

            TextArea.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnTextScrolled));
            Document.TextChanged += OnDocumentTextChanged;
            UpdateLineNumbers();
        }

        public TextArea TextArea { get; }

        public TextDocument Document => TextArea.Document;

        public TextEditorOptions Options => TextArea.Options;

        /// <summary>The whole text; setting it puts the caret at the start.</summary>
        public string Text
        {
            get { return Document.Text; }
            set
            {
                Document.Text = value;
                TextArea.CaretIndex = 0;
                TextArea.ScrollToHome();
            }
        }

        public bool IsReadOnly
        {
            get { return TextArea.IsReadOnly; }
            set { TextArea.IsReadOnly = value; }
        }

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public IHighlightingDefinition SyntaxHighlighting
        {
            get { return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty); }
            set { SetValue(SyntaxHighlightingProperty, value); }
        }

        public int SelectionStart => TextArea.SelectionStart;

        public int SelectionLength => TextArea.SelectionLength;

        public string SelectedText => TextArea.SelectedText;

        public void Select(int start, int length)
        {
            TextArea.Select(start, length);
        }

        /// <summary>Scrolls the 1-based <paramref name="line"/> into view.</summary>
        public void ScrollToLine(int line)
        {
            TextArea.UpdateLayout();
            if (TextArea.LineCount > 0) TextArea.ScrollToLine(Math.Max(0, Math.Min(line - 1, TextArea.LineCount - 1)));
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0) throw new ArgumentOutOfRangeException(nameof(index));
            return _root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void OnDocumentTextChanged(object sender, EventArgs e)
        {
            UpdateLineNumbers();
            _marks.InvalidateVisual();
        }

        private void OnTextScrolled(object sender, ScrollChangedEventArgs e)
        {
            _gutter.ScrollToVerticalOffset(e.VerticalOffset);
            _marks.InvalidateVisual();
        }

        private void UpdateLineNumbers()
        {
            int lines = Document.LineCount;
            if (lines == _numberedLines) return;
            _numberedLines = lines;

            var numbers = new StringBuilder();
            for (int i = 1; i <= lines; i++)
            {
                if (i > 1) numbers.Append('\n');
                numbers.Append(i.ToString(CultureInfo.InvariantCulture));
            }
            _lineNumbers.Text = numbers.ToString();
        }

        private static void OnShowLineNumbersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextEditor)d)._gutter.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Draws the tab, line-end and column-ruler marks over the visible lines of the text area.</summary>
        private sealed class MarkLayer : FrameworkElement
        {
            /// <summary>
            /// The ruler column is fixed at 80 in this stub, whereas AvalonEdit reads it from
            /// TextEditorOptions.ColumnRulerPosition, whose default is 80.
            /// </summary>
            private const int ColumnRulerPosition = 80;
            private static readonly Brush MarkBrush = Brushes.DarkGray;
            private readonly TextArea _textArea;

            public MarkLayer(TextArea textArea)
            {
                _textArea = textArea;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var options = _textArea.Options;
                if (!options.ShowTabs && !options.ShowEndOfLine && !options.ShowColumnRuler) return;

                int first = _textArea.GetFirstVisibleLineIndex();
                int last = _textArea.GetLastVisibleLineIndex();
                if (first < 0 || last < 0) return;

                drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, _textArea.ViewportWidth, _textArea.ViewportHeight)));
                string text = _textArea.Text;
                for (int line = first; line <= last; line++)
                {
                    int start = _textArea.GetCharacterIndexFromLineIndex(line);
                    int end = Math.Min(text.Length, start + _textArea.GetLineLength(line));
                    for (int i = start; i < end; i++)
                    {
                        if (text[i] == '\t' && options.ShowTabs) DrawMark(drawingContext, "\u00BB", i);
                        if ((text[i] == '\r' || text[i] == '\n') && options.ShowEndOfLine)
                        {
                            DrawMark(drawingContext, "\u00B6", i);
                            break;
                        }
                    }
                }

                if (options.ShowColumnRuler)
                {
                    var origin = _textArea.GetRectFromCharacterIndex(_textArea.GetCharacterIndexFromLineIndex(first));
                    double x = origin.Left + Format("0").WidthIncludingTrailingWhitespace * ColumnRulerPosition;
                    drawingContext.DrawLine(new Pen(MarkBrush, 1), new Point(x, 0), new Point(x, _textArea.ViewportHeight));
                }
                drawingContext.Pop();
            }

            private void DrawMark(DrawingContext drawingContext, string mark, int charIndex)
            {
                var rect = _textArea.GetRectFromCharacterIndex(charIndex);
                if (!rect.IsEmpty) drawingContext.DrawText(Format(mark), rect.TopLeft);
            }

            private FormattedText Format(string mark)
            {
                var typeface = new Typeface(_textArea.FontFamily, _textArea.FontStyle, _textArea.FontWeight, _textArea.FontStretch);
                return new FormattedText(mark, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                    _textArea.FontSize, MarkBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            }
        }
    }
}
