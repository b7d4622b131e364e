// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
namespace ICSharpCode.AvalonEdit
{
    /// <summary>Display and indentation settings of a <see cref="TextEditor"/>.</summary>
    public class TextEditorOptions
    {
        /// <summary>Draws a vertical line at <see cref="ColumnRulerPosition"/>.</summary>
        public bool ShowColumnRuler { get; set; }

        public int ColumnRulerPosition { get; set; } = 80;

        /// <summary>Marks each line end with a pilcrow.</summary>
        public bool ShowEndOfLine { get; set; }

        /// <summary>Marks each tab character with a chevron.</summary>
        public bool ShowTabs { get; set; }

        public int IndentationSize { get; set; } = 4;

        public bool ConvertTabsToSpaces { get; set; }

        /// <summary>One level of indentation: a tab, or <see cref="IndentationSize"/> spaces.</summary>
        public string IndentationString => ConvertTabsToSpaces ? new string(' ', IndentationSize) : "\t";
    }
}
