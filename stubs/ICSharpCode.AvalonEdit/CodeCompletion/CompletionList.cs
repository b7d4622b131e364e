// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// The list of a <see cref="CompletionWindow"/>: shows the entries whose text contains the typed
    /// text and selects the best one (starting with it, then by priority).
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
            MaxHeight = 200;
            MinWidth = 150;

            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetValue(WidthProperty, 16.0);
            image.SetValue(HeightProperty, 16.0);
            image.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            image.SetBinding(Image.SourceProperty, new Binding(nameof(ICompletionData.Image)));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(ICompletionData.Content)));
            row.AppendChild(image);
            row.AppendChild(content);
            ItemTemplate = new DataTemplate { VisualTree = row };

            var itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(ToolTipProperty, new Binding(nameof(ICompletionData.Description))));
            ItemContainerStyle = itemStyle;
        }

        /// <summary>Asks the owner (the completion window) to insert the selected entry.</summary>
        public event EventHandler InsertionRequested;

        public IList<ICompletionData> CompletionData => _data;

        public void RequestInsertion(EventArgs e)
        {
            InsertionRequested?.Invoke(this, e);
        }

        /// <summary>Filters the list by <paramref name="text"/> and selects the best match; with no match every entry shows and none is selected.</summary>
        public void SelectItem(string text)
        {
            _filter = text ?? string.Empty;
            _view.Refresh();
            var visible = _view.Cast<ICompletionData>().ToList();
            if (visible.Count == 0)
            {
                _filter = string.Empty;
                _view.Refresh();
                SelectedIndex = -1;
                return;
            }

            var best = visible.Where(d => d.Text.StartsWith(_filter, StringComparison.OrdinalIgnoreCase))
                              .OrderByDescending(d => d.Priority)
                              .FirstOrDefault() ?? visible[0];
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
