using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Find and replace over an AvalonEdit editor. The editor window adds the three command
    /// bindings (Ctrl+F find, F3 find next, Ctrl+H replace); ShowFind opens the search window,
    /// whose buttons call back here. The search options are read from the window's named fields
    /// (whatInput, replaceInput, chkCase, chkWholeWord, chkRegex) and kept after it closes, so F3
    /// goes on searching for the last text.
    /// </summary>
    public class FindReplaceDecorator
    {
        public static readonly RoutedUICommand FindNextCommand = new RoutedUICommand(
            "Find Next", "FindNext", typeof(FindReplaceDecorator), new InputGestureCollection { new KeyGesture(Key.F3) });

        private FindReplaceSearchWindow _searchWindow;
        private string _findText = string.Empty;
        private string _replaceText = string.Empty;
        private bool _matchCase;
        private bool _wholeWord;
        private bool _useRegex;

        public FindReplaceDecorator()
        {
            FindBinding = new CommandBinding(ApplicationCommands.Find, (s, e) => ShowFind());
            FindNextBinding = new CommandBinding(FindNextCommand, (s, e) =>
            {
                if (string.IsNullOrEmpty(_findText))
                    ShowFind();
                else
                    FindNext(false);
            });
            ReplaceBinding = new CommandBinding(ApplicationCommands.Replace, (s, e) => ShowFind());
        }

        public TextEditor CurrentEditor { get; set; }

        public Window OwnerWindow { get; set; }

        public CommandBinding FindBinding { get; private set; }

        public CommandBinding FindNextBinding { get; private set; }

        public CommandBinding ReplaceBinding { get; private set; }

        /// <summary>
        /// Opens the search window (or brings the open one forward). A selection on one line is
        /// put into "Find what".
        /// </summary>
        public void ShowFind()
        {
            if (_searchWindow == null)
            {
                _searchWindow = new FindReplaceSearchWindow(this) { Owner = OwnerWindow };
                _searchWindow.whatInput.Text = _findText;
                _searchWindow.replaceInput.Text = _replaceText;
                _searchWindow.chkCase.IsChecked = _matchCase;
                _searchWindow.chkWholeWord.IsChecked = _wholeWord;
                _searchWindow.chkRegex.IsChecked = _useRegex;
                _searchWindow.Closed += (s, e) =>
                {
                    ReadOptions();
                    _searchWindow = null;
                };
            }

            if (CurrentEditor != null && CurrentEditor.SelectionLength > 0)
            {
                var selected = CurrentEditor.SelectedText;
                if (selected.IndexOf('\n') < 0)
                    _searchWindow.whatInput.Text = selected;
            }

            _searchWindow.Show();
            _searchWindow.Activate();
            _searchWindow.whatInput.Focus();
            _searchWindow.whatInput.SelectAll();
        }

        public void CloseWindow()
        {
            if (_searchWindow != null)
                _searchWindow.Close();
        }

        /// <summary>
        /// Selects the next match after the selection (reverse: the previous one before it),
        /// wrapping round the document. False when the text has no match at all.
        /// </summary>
        public bool FindNext(bool reverse)
        {
            var regex = GetRegex(reverse);
            if (regex == null || CurrentEditor == null)
                return false;

            var text = CurrentEditor.Text;
            var start = reverse
                            ? CurrentEditor.SelectionStart
                            : CurrentEditor.SelectionStart + CurrentEditor.SelectionLength;

            var match = regex.Match(text, start);
            if (!match.Success)
            {
                // Wrap round: from the end backwards, or from the start forwards.
                match = reverse ? regex.Match(text, text.Length) : regex.Match(text, 0);
            }

            if (!match.Success)
            {
                DialogFactory.CreateMessageDialogOk(string.Format("\"{0}\" was not found.", _findText)).ShowDialog();
                return false;
            }

            SelectMatch(match.Index, match.Length);
            return true;
        }

        public bool FindPrevious()
        {
            return FindNext(true);
        }

        /// <summary>
        /// Selects the first match and reports how many there are and on which lines.
        /// </summary>
        public void FindAll()
        {
            var regex = GetRegex(false);
            if (regex == null || CurrentEditor == null)
                return;

            var matches = regex.Matches(CurrentEditor.Text).Cast<Match>().Where(m => m.Length > 0).ToList();
            if (matches.Count == 0)
            {
                DialogFactory.CreateMessageDialogOk(string.Format("\"{0}\" was not found.", _findText)).ShowDialog();
                return;
            }

            SelectMatch(matches[0].Index, matches[0].Length);
            var lines = matches.Select(m => CurrentEditor.Document.GetLineByOffset(m.Index).LineNumber).Distinct();
            DialogFactory.CreateMessageDialogOk(string.Format("{0} match(es) found on line(s): {1}", matches.Count, string.Join(", ", lines))).ShowDialog();
        }

        /// <summary>
        /// Replaces the selection when it is a match, then moves on to the next match.
        /// </summary>
        public void Replace()
        {
            var regex = GetRegex(false);
            if (regex == null || CurrentEditor == null || CurrentEditor.IsReadOnly)
                return;

            if (CurrentEditor.SelectionLength > 0)
            {
                var match = regex.Match(CurrentEditor.SelectedText);
                if (match.Success && match.Index == 0 && match.Length == CurrentEditor.SelectionLength)
                {
                    var start = CurrentEditor.SelectionStart;
                    var replacement = _useRegex ? match.Result(_replaceText) : _replaceText;
                    CurrentEditor.Document.Replace(start, match.Length, replacement);
                    CurrentEditor.Select(start + replacement.Length, 0);
                }
            }

            FindNext(false);
        }

        /// <summary>
        /// Replaces every match. With confirm, the user is asked first.
        /// </summary>
        public void ReplaceAll(bool confirm)
        {
            var regex = GetRegex(false);
            if (regex == null || CurrentEditor == null || CurrentEditor.IsReadOnly)
                return;

            var matches = regex.Matches(CurrentEditor.Text).Cast<Match>().Where(m => m.Length > 0).ToList();
            if (matches.Count == 0)
            {
                DialogFactory.CreateMessageDialogOk(string.Format("\"{0}\" was not found.", _findText)).ShowDialog();
                return;
            }

            if (confirm)
            {
                var answer = DialogFactory.CreateMessageDialog(string.Format("Replace all {0} occurrence(s) of \"{1}\"?", matches.Count, _findText)).ShowDialog();
                if (answer != true)
                    return;
            }

            // One change of the whole text, so the replacement is undone in one step.
            var text = CurrentEditor.Text;
            var replaced = regex.Replace(text, m => m.Length == 0 ? m.Value : (_useRegex ? m.Result(_replaceText) : _replaceText));
            CurrentEditor.Document.Replace(0, text.Length, replaced);
        }

        private void SelectMatch(int offset, int length)
        {
            CurrentEditor.Select(offset, length);
            CurrentEditor.ScrollToLine(CurrentEditor.Document.GetLineByOffset(offset).LineNumber);
        }

        /// <summary>
        /// Copies the options from the open search window, then builds the pattern. Null (and an
        /// error message for a bad regular expression) when there is nothing to search for.
        /// </summary>
        private Regex GetRegex(bool reverse)
        {
            ReadOptions();
            if (string.IsNullOrEmpty(_findText))
                return null;

            var pattern = _useRegex ? _findText : Regex.Escape(_findText);
            if (_wholeWord)
                pattern = "\\b" + pattern + "\\b";

            var options = RegexOptions.Multiline;
            if (!_matchCase)
                options |= RegexOptions.IgnoreCase;
            if (reverse)
                options |= RegexOptions.RightToLeft;

            try
            {
                return new Regex(pattern, options);
            }
            catch (ArgumentException ex)
            {
                DialogFactory.CreateErrorDialog("The regular expression is not valid.", ex, "FRD:0001-0").ShowDialog();
                return null;
            }
        }

        private void ReadOptions()
        {
            if (_searchWindow == null)
                return;

            _findText = _searchWindow.whatInput.Text ?? string.Empty;
            _replaceText = _searchWindow.replaceInput.Text ?? string.Empty;
            _matchCase = _searchWindow.chkCase.IsChecked == true;
            _wholeWord = _searchWindow.chkWholeWord.IsChecked == true;
            _useRegex = _searchWindow.chkRegex.IsChecked == true;
        }
    }
}
