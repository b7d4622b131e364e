/*
 * Shows a modal prompt that uses its own dependency properties as the binding source for its
 * title, messages, button caption and second-field visibility. Callers set these properties, open
 * the window with ShowDialog, and read ResultText after it returns. Confirming copies the input
 * control's Password into ResultText and sets DialogResult to true, while Cancel sets it to false.
 * Right-to-left client settings flip the layout, and a mouse down anywhere on the window drags it.
 */
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.ObviVan.Presentation
{
    /// <summary>
    /// Interaction logic for PromptWnd.xaml
    /// </summary>
    public partial class PromptWnd : MetroWindow
    {
        /// <summary>
        /// These properties are dependency properties so that bindings in the XAML update when a
        /// caller sets them after construction; each PropertyMetadata gives the value shown when a
        /// caller sets nothing.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(string), typeof(PromptWnd), new PropertyMetadata("ObviVan Prompt Window"));
        /// <summary>
        /// ResultText starts as null and is only filled by the confirm handler, so after a cancel
        /// it keeps whatever value the caller gave it, null by default.
        /// </summary>
        public static readonly DependencyProperty ResultTextProperty = DependencyProperty.Register("ResultText", typeof(string), typeof(PromptWnd), new PropertyMetadata(null));
        public static readonly DependencyProperty ResultText2Property = DependencyProperty.Register("ResultText2", typeof(string), typeof(PromptWnd), new PropertyMetadata(null));
        public static readonly DependencyProperty MessageTextProperty = DependencyProperty.Register("MessageText", typeof(string), typeof(PromptWnd), new PropertyMetadata("Some dummy forgot to set a message here! I don't know, Just guess what this text box is for."));
        public static readonly DependencyProperty MessageText2Property = DependencyProperty.Register("MessageText2", typeof(string), typeof(PromptWnd), new PropertyMetadata(null));
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(PromptWnd), new PropertyMetadata("Ok"));
        /// <summary>
        /// The second field is visible by default, so a prompt that needs only one input must set
        /// this to Collapsed or Hidden.
        /// </summary>
        public static readonly DependencyProperty SecondFieldVisibilityProperty = DependencyProperty.Register("SecondFieldVisibility", typeof(Visibility), typeof(PromptWnd), new PropertyMetadata(Visibility.Visible));

        public PromptWnd()
        {
            InitializeComponent();

            if (ClientSettings.Instance.IsRtl())
                FlowDirection = FlowDirection.RightToLeft;

            // Setting DataContext to the window itself lets the XAML bind straight to the
            // properties declared below.
            DataContext = this;
        }

        public string WindowTitle
        {
            get { return (string)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        public string ResultText
        {
            get { return (string)GetValue(ResultTextProperty); }
            set { SetValue(ResultTextProperty, value); }
        }

        public string ResultText2
        {
            get { return (string)GetValue(ResultText2Property); }
            set { SetValue(ResultText2Property, value); }
        }

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        public string MessageText2
        {
            get { return (string)GetValue(MessageText2Property); }
            set { SetValue(MessageText2Property, value); }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public Visibility SecondFieldVisibility
        {
            get { return (Visibility)GetValue(SecondFieldVisibilityProperty); }
            set { SetValue(SecondFieldVisibilityProperty, value); }
        }

        private void cmdValidate_Click(object sender, RoutedEventArgs e)
        {
            // ResultText is assigned before DialogResult because setting DialogResult closes the
            // dialog, and the caller reads ResultText once ShowDialog returns.
            ResultText = input.Password;
            // Setting DialogResult only works on a window opened with ShowDialog; WPF throws
            // InvalidOperationException otherwise.
            DialogResult = true;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CmdCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // A false DialogResult closes the dialog without touching ResultText.
            DialogResult = false;
        }
    }
}
