// Stand-in for MahApps.Metro: only the members this project calls; not the library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A TabControl that slides and fades the content of the newly selected tab in.
    /// </summary>
    public class MetroAnimatedTabControl : TabControl
    {
        private static readonly Duration TransitionDuration = new Duration(TimeSpan.FromMilliseconds(200));

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Only the tab control's own selection animates, not a selection bubbling from a child list.
            if (!ReferenceEquals(e.OriginalSource, this)) return;

            var host = GetTemplateChild("PART_SelectedContentHost") as FrameworkElement;
            if (host == null) return;

            var slide = new TranslateTransform(20, 0);
            host.RenderTransform = slide;
            slide.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(20, 0, TransitionDuration));
            host.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TransitionDuration));
        }
    }
}
