/*
 * Error message window that can reveal technical details beneath the message. Every constructor
 * chains to the parameterless one, which loads the XAML, binds the window to itself and sets the
 * flow direction. The others then set the message and label, and optionally a detail document
 * built from a FlowDocument, an exception or a StringBuilder. Setting ExceptionDocument pushes the
 * document into the rich text box through a property callback, and the label button toggles that
 * box's visibility.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using MahApps.Metro.Controls;
using RALBETO.Client.Common.Global;
using System.Collections.Generic;

namespace RALBETO.Client.ObviVan.Presentation.Messages {
    /// <summary>
    ///     Interaction logic for ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog : MetroWindow {
        #region Constants

        private const string EX_LABEL_PREFIX = "EX-";

        #endregion Constants

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ErrorDialog" /> class.
        /// </summary>
        public ErrorDialog() {
            InitializeComponent();
            // Binding to itself lets the XAML reach the dependency properties declared below.
            DataContext = this;
            // The client setting is cast straight to the WPF enum, so its value must be 0 for
            // left-to-right or 1 for right-to-left.
            FlowDirection = (FlowDirection)ClientSettings.Instance.FlowDirection;
            ShowExceptionDetails = false;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ErrorDialog" /> class.
        /// </summary>
        public ErrorDialog(string messageText, string exLabel = "0000", bool enableShowException = true)
            : this() {
            MessageText = messageText;
            // The label is stored as passed; the "EX-0000" registration default shows only when
            // the property is never set.
            ExceptionLabelText = exLabel;
            // A false value collapses the label button, through the inverted converter in the XAML.
            ExceptionIconDisabled = !enableShowException;
        }

        public ErrorDialog(string messageText, FlowDocument document, string exLabel = "0000", bool enableShowException = true)
            : this(messageText, exLabel, enableShowException) {
            ExceptionDocument = document;
            // ExceptionLabelButton exists only after InitializeComponent has run in the chained
            // constructor, so the tooltip is set afterwards.
            ExceptionLabelButton.ToolTip = "Click to toggle the stack trace details";
        }

        public ErrorDialog(string messageText, Exception exception, string exLabel = "0000", bool enableShowException = true)
            : this(messageText, exLabel, enableShowException) {
            // The text from ParseException becomes one paragraph holding a single Run.
            ExceptionDocument = new FlowDocument(new Paragraph(new Run((ParseException(exception)))));
            ExceptionLabelButton.ToolTip = "Click to toggle the stack trace details";
        }

        public ErrorDialog(string messageText, StringBuilder stringbuilder, string exLabel = "0000", bool enableShowException = true)
            : this(messageText, exLabel, enableShowException) {
            ExceptionDocument = new FlowDocument(new Paragraph(new Run((stringbuilder.ToString()))));
            ExceptionLabelButton.ToolTip = "Click to toggle the stack trace details";
        }

        private void ExceptionLabelButton_OnClick(object sender, RoutedEventArgs e) {
            ShowExceptionDetails = !ShowExceptionDetails;
            // Each click flips the flag and sets the rich text box's Visibility to match it.
            ExceptionRichTb.Visibility = ShowExceptionDetails ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OKCmd_OnClick(object sender, RoutedEventArgs e) {
            if (IsModal()) {
                DialogResult = true;
            }
            else {
                Close();
            }
        }

        public bool IsModal() {
            // Reads WPF's private modal flag by reflection; if the field is missing, the window
            // counts as not modal, and OK falls back to Close.
            FieldInfo windowShowingAsDialogField = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);
            return (windowShowingAsDialogField != null) && ((bool)windowShowingAsDialogField.GetValue(this));
        }

        /// <summary>
        /// Builds the detail text: type, message, source, target method and stack of the top
        /// exception, then each exception down the InnerException chain. ex must not be null, since
        /// its type is read first.
        /// </summary>
        internal static string ParseException(Exception ex) {
            // Only an exact AggregateException is flattened, not a subclass. E.g. an
            // AggregateException wrapping an IOException that wraps an UnauthorizedAccessException
            // prints the flattened aggregate's header, then IOException and
            // UnauthorizedAccessException as two tab-indented inner entries, since the flattened
            // copy's InnerException is its first inner exception.
            if (ex.GetType() == typeof(AggregateException)) {
                ex = ((AggregateException)ex).Flatten();
            }
            var message = new StringBuilder();
            message.AppendLine("Excepion: " + ex.GetType().FullName);
            message.AppendLine("Message: " + ex.Message);
            message.AppendLine("Source: " + ex.Source);
            // An exception that was never thrown, such as the one Flatten returns, has no TargetSite.
            message.AppendLine("Target: " + ex.TargetSite?.Name);
            message.AppendLine("Stack: " + ex.StackTrace);
            message.AppendLine("");
            // With no inner exception, a single null marker line is written, so the inner section
            // is never empty.
            if (ex.InnerException == null) {
                message.AppendLine("- Inner Exception: null");
            } else {
                for (var inner = ex.InnerException; inner != null; inner = inner.InnerException) {
                    message.AppendLine("\t - Inner Exception: " + inner.GetType().FullName);
                    message.AppendLine("\t - Message: " + inner.Message);
                    message.AppendLine("\t - Stack: " + inner.StackTrace);
                    message.AppendLine("");
                }
            }
            return message.ToString();
        }

        /// <summary>
        /// Runs on each change of ExceptionDocument and hands the new document to ExceptionRichTb.
        /// </summary>
        private static void OnExceptionDocumentChanging(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var win = d as ErrorDialog;
            if (win != null) {
                win.ExceptionRichTb.Document = e.NewValue as FlowDocument;
            }
        }
        #endregion Constructors
        #region Fields

        /// <summary>
        /// Registration defaults: label "EX-0000", no document, details hidden, icon disabled
        /// (true) and no message; the message constructors override the icon flag with
        /// !enableShowException.
        /// </summary>
        public static readonly DependencyProperty ExceptionLabelTextProperty = DependencyProperty.Register("ExceptionLabelText", typeof(string), typeof(ErrorDialog), new PropertyMetadata("EX-0000"));
        public static readonly DependencyProperty ExceptionDocumentProperty = DependencyProperty.Register("ExceptionDocument", typeof(FlowDocument), typeof(ErrorDialog), new PropertyMetadata(OnExceptionDocumentChanging));

        public static readonly DependencyProperty ExceptionIconDisabledProperty = DependencyProperty.Register("ExceptionIconDisabled", typeof(bool), typeof(ErrorDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty MessageTextProperty = DependencyProperty.Register("MessageText", typeof(string), typeof(ErrorDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowExceptionDetailsProperty = DependencyProperty.Register("ShowExceptionDetails", typeof(bool), typeof(ErrorDialog), new PropertyMetadata(false));

        public FlowDocument ExceptionDocument {
            get { return (FlowDocument)GetValue(ExceptionDocumentProperty); }
            set { SetValue(ExceptionDocumentProperty, value); }
        }

        public string ExceptionLabelText {
            get { return (string)GetValue(ExceptionLabelTextProperty); }
            set { SetValue(ExceptionLabelTextProperty, value); }
        }

        public string MessageText {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        public bool ShowExceptionDetails {
            get { return (bool)GetValue(ShowExceptionDetailsProperty); }
            set { SetValue(ShowExceptionDetailsProperty, value); }
        }

        public bool ExceptionIconDisabled {
            get { return (bool)GetValue(ExceptionIconDisabledProperty); }
            set { SetValue(ExceptionIconDisabledProperty, value); }
        }

        #endregion Fields

        private void ErrorDialog_OnLoaded(object sender, RoutedEventArgs e) {
            // Only a window shown without ShowDialog gets its title-bar close button shown and
            // enabled; a modal one keeps whatever it had and closes through OK.
            if (!IsModal()) {
                IsCloseButtonEnabled = true;
                ShowCloseButton = true;
            }
        }
    }
}
