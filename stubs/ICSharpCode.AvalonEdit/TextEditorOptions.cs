// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
namespace ICSharpCode.AvalonEdit
{
    /// <summary>Display and indentation settings of a <see cref="TextEditor"/>.</summary>
    public class TextEditorOptions
    {
        /// <summary>Draws a vertical line at column 80.</summary>
        public bool ShowColumnRuler { get; set; }

        /// <summary>Marks each line end with a pilcrow.</summary>
        public bool ShowEndOfLine { get; set; }

        /// <summary>Marks each tab character with a chevron.</summary>
        public bool ShowTabs { get; set; }

        /// <summary>One level of indentation: a tab.</summary>
        public string IndentationString => "\t";
    }
}
