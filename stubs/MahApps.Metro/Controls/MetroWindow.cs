// Stand-in for MahApps.Metro: only the members this project calls; not the library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A window that draws its own title bar (icon, title, minimize/maximize/close buttons) inside
    /// the client area through <see cref="WindowChrome"/>; the look comes from Themes/Generic.xaml.
    /// </summary>
    public class MetroWindow : Window
    {
        /// <summary>
        /// The title bar height is fixed at 30 in this stub; MahApps makes it the settable
        /// TitleBarHeight property, whose default is 30.
        /// </summary>
        private const double TitleBarHeight = 30;

        public static readonly DependencyProperty ShowTitleBarProperty = DependencyProperty.Register(
            nameof(ShowTitleBar), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnChromeChanged));

        public static readonly DependencyProperty UseNoneWindowStyleProperty = DependencyProperty.Register(
            nameof(UseNoneWindowStyle), typeof(bool), typeof(MetroWindow), new PropertyMetadata(false, OnChromeChanged));

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            nameof(ShowCloseButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty IsCloseButtonEnabledProperty = DependencyProperty.Register(
            nameof(IsCloseButtonEnabled), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowIconOnTitleBarProperty = DependencyProperty.Register(
            nameof(ShowIconOnTitleBar), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty WindowTransitionsEnabledProperty = DependencyProperty.Register(
            nameof(WindowTransitionsEnabled), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty GlowBrushProperty = DependencyProperty.Register(
            nameof(GlowBrush), typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, OnGlowBrushChanged));

        private readonly WindowChrome _chrome;

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public MetroWindow()
        {
            _chrome = new WindowChrome
            {
                CaptionHeight = TitleBarHeight,
                ResizeBorderThickness = new Thickness(5),
                GlassFrameThickness = new Thickness(0),
                CornerRadius = new CornerRadius(0),
                UseAeroCaptionButtons = false
            };
            WindowChrome.SetWindowChrome(this, _chrome);
            Loaded += OnLoaded;
        }

        /// <summary>Shows the title bar (icon and title); the window buttons stay unless <see cref="UseNoneWindowStyle"/>.</summary>
        public bool ShowTitleBar
        {
            get { return (bool)GetValue(ShowTitleBarProperty); }
            set { SetValue(ShowTitleBarProperty, value); }
        }

        /// <summary>Hides the title bar and the window buttons.</summary>
        public bool UseNoneWindowStyle
        {
            get { return (bool)GetValue(UseNoneWindowStyleProperty); }
            set { SetValue(UseNoneWindowStyleProperty, value); }
        }

        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        public bool IsCloseButtonEnabled
        {
            get { return (bool)GetValue(IsCloseButtonEnabledProperty); }
            set { SetValue(IsCloseButtonEnabledProperty, value); }
        }

        public bool ShowIconOnTitleBar
        {
            get { return (bool)GetValue(ShowIconOnTitleBarProperty); }
            set { SetValue(ShowIconOnTitleBarProperty, value); }
        }

        /// <summary>Fades the content in when the window is loaded.</summary>
        public bool WindowTransitionsEnabled
        {
            get { return (bool)GetValue(WindowTransitionsEnabledProperty); }
            set { SetValue(WindowTransitionsEnabledProperty, value); }
        }

        /// <summary>Colours the window border, unless a BorderBrush is set on the window itself.</summary>
        public Brush GlowBrush
        {
            get { return (Brush)GetValue(GlowBrushProperty); }
            set { SetValue(GlowBrushProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            HookButton("PART_Min", () => WindowState = WindowState.Minimized);
            HookButton("PART_Max", () => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
            HookButton("PART_Close", Close);
            UpdateCaption();
        }

        private void HookButton(string name, Action action)
        {
            var button = GetTemplateChild(name) as Button;
            if (button != null) button.Click += (s, e) => action();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            var content = GetTemplateChild("PART_Content") as UIElement;
            if (!WindowTransitionsEnabled || content == null) return;
            content.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(250)));
        }

        /// <summary>The drag area of the chrome follows the visible title bar.</summary>
        private void UpdateCaption()
        {
            _chrome.CaptionHeight = ShowTitleBar && !UseNoneWindowStyle ? TitleBarHeight : 0;
        }

        private static void OnChromeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MetroWindow)d).UpdateCaption();
        }

        /// <summary>
        /// MahApps draws GlowBrush as a glow outside the window edges, while this stub only copies
        /// it into BorderBrush.
        /// </summary>
        private static void OnGlowBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (MetroWindow)d;
            if (window.ReadLocalValue(BorderBrushProperty) == DependencyProperty.UnsetValue)
                window.SetCurrentValue(BorderBrushProperty, e.NewValue);
        }
    }
}
