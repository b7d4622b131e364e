/*
 * Fades a WPF background window out and then closes it. The constructor builds the storyboard
 * once, and FadeOut queues its start on the dispatcher. When the storyboard completes, the window
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;

namespace RALBETO.Client.ObviVan.PresentationVt.ProjectBoxVt
{
    /// <summary>
    /// ClassName: QMessageBackgroundVt.cs
    /// Description: 界面背景控件
    /// </summary>
    public partial class QMessageBackgroundVt : Window
    {
        private readonly Storyboard fadeOutStoryboard;

        public QMessageBackgroundVt()
        {
            this.InitializeComponent();
            fadeOutStoryboard = new Storyboard();
            fadeOutStoryboard.Completed += this.fadeOutStoryboard_Completed;

            // Because the start value is set explicitly, opacity jumps to 0.7 first and then
            // animates to 0 over 0.3 seconds.
            var ani = new DoubleAnimation(0.7, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            Storyboard.SetTarget(ani, this);
            Storyboard.SetTargetProperty(ani, new PropertyPath(OpacityProperty));
            fadeOutStoryboard.Children.Add(ani);
        }

        public void FadeOut()
        {
            // Queued at Render priority instead of started inline, so the fade begins after the
            // dispatcher's current work.
            Dispatcher.BeginInvoke(new Action(fadeOutStoryboard.Begin), DispatcherPriority.Render);
        }

        private void fadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            // Runs only once the opacity reaches 0.
            this.Close();
        }
    }
}
