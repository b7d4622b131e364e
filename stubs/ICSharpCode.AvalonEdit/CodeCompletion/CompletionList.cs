// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// The list of a <see cref="CompletionWindow"/>: shows the entries whose text contains the typed
    /// text and selects the first one starting with it.
    /// </summary>
    public class CompletionList : ListBox
    {
        private readonly ObservableCollection<ICompletionData> _data = new ObservableCollection<ICompletionData>();
        private readonly ListCollectionView _view;
        private string _filter = string.Empty;

        public CompletionList()
        {
            _view = new ListCollectionView(_data) { Filter = Matches };
            ItemsSource = _view;
            DisplayMemberPath = nameof(ICompletionData.Text);
            MaxHeight = 200;
            MinWidth = 150;
        }

        /// <summary>Asks the owner (the completion window) to insert the selected entry.</summary>
        internal event EventHandler InsertionRequested;

        public IList<ICompletionData> CompletionData => _data;

        public void RequestInsertion(EventArgs e)
        {
            InsertionRequested?.Invoke(this, e);
        }

        /// <summary>Filters the list by <paramref name="text"/> and selects the best match; with no match every entry shows and none is selected.</summary>
        internal void SelectItem(string text)
        {
            _filter = text;
            _view.Refresh();
            var visible = _view.Cast<ICompletionData>().ToList();
            if (visible.Count == 0)
            {
                _filter = string.Empty;
                _view.Refresh();
                SelectedIndex = -1;
                return;
            }

            var best = visible.FirstOrDefault(d => d.Text.StartsWith(_filter, StringComparison.OrdinalIgnoreCase)) ?? visible[0];
            SelectedItem = best;
            ScrollIntoView(best);
        }

        /// <summary>Moves the selection by <paramref name="step"/> entries, staying inside the list.</summary>
        internal void MoveSelection(int step)
        {
            if (Items.Count == 0) return;
            SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, SelectedIndex + step));
            ScrollIntoView(SelectedItem);
        }

        private bool Matches(object item)
        {
            return _filter.Length == 0 || ((ICompletionData)item).Text.IndexOf(_filter, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
