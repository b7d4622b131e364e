using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace RALBETO.Client.ObviVan.Controls.ThreadingComponent
{
    /// <summary>
    /// Busy spinner: a ring of dots, fading from full to faint, that turns one dot further on every
    /// tick while the control is visible. It stops when hidden or unloaded.
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        private const int DotCount = 10;
        private const double Radius = 50d;
        private const double DotSize = 18d;

        private readonly DispatcherTimer _animationTimer;

        public CircularProgressBar()
        {
            InitializeComponent();

            _animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(75)
            };
            _animationTimer.Tick += (s, e) => SpinnerRotate.Angle = (SpinnerRotate.Angle + 360d / DotCount) % 360d;

            BuildDots();
        }

        private void BuildDots()
        {
            // Dot i sits at angle i*36 degrees on a circle around the canvas centre (60,60); its
            // opacity falls from 1 to 0.1 so the ring reads as turning.
            var centre = SpinnerCanvas.Width / 2d;
            for (var i = 0; i < DotCount; i++)
            {
                var angle = Math.PI * 2d * i / DotCount;
                var dot = new Ellipse
                {
                    Width = DotSize,
                    Height = DotSize,
                    Opacity = 1d - 0.9d * i / DotCount
                };
                // The dots take the control's Foreground: the accent brush when the theme has one.
                dot.SetBinding(Shape.FillProperty, new Binding("Foreground") { Source = this });
                Canvas.SetLeft(dot, centre + Radius * Math.Sin(angle) - DotSize / 2d);
                Canvas.SetTop(dot, centre - Radius * Math.Cos(angle) - DotSize / 2d);
                SpinnerCanvas.Children.Add(dot);
            }
        }

        private void CircularProgressBar_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                _animationTimer.Start();
            else
                _animationTimer.Stop();
        }

        private void CircularProgressBar_OnUnloaded(object sender, RoutedEventArgs e)
        {
            _animationTimer.Stop();
        }
    }
}
