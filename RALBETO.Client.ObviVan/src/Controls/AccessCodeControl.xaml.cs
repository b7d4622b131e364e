/*
 * A WPF user control that takes an access code, checks it locally, sends it to a repository for
 * validation and copies the server's reply into the bound AccessCodeItem. The item arrives through
 * the BoundCode dependency property, whose change callback makes it the DataContext, and typing
 * stores the trimmed text in its AccessCode. ValidateAccessCode is called from outside with a
 * proxy once BoundCode is set; after a reply it fills the item's fields and raises the bubbling
 * GoForward routed event. The activate button only forwards clicks through BtnActivateClick, and
 * the progress indicator's visibility toggles the info image.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.Resources;
using log4net;
using Global = RALBETO.Client.Common.Global;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for AccessCodeControl.xaml
    /// </summary>
    public partial class AccessCodeControl
    {
        #region Local members

        /// <summary>
        /// Bubbles up the element tree, so any ancestor can handle the step forward after
        /// validation without holding a reference to this control.
        /// </summary>
        public static readonly RoutedEvent GoForwardEvent = EventManager.RegisterRoutedEvent("GoForward", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AccessCodeControl));
        /// <summary>
        /// Every new value passes through OnBoundCodeChanged, which makes it the control's
        /// DataContext.
        /// </summary>
        public static readonly DependencyProperty BoundCodeProperty = DependencyProperty.Register("BoundCode", typeof(AccessCodeItem), typeof(AccessCodeControl), new FrameworkPropertyMetadata(OnBoundCodeChanged));
        /// <summary>
        /// A plain CLR event, not routed, so only direct subscribers receive activate-button
        /// clicks.
        /// </summary>
        public event RoutedEventHandler BtnActivateClick;

        #endregion
        #region Constructor

        public AccessCodeControl()
        { 
            InitializeComponent();

            // Set layout according to language setting
            if (Global.ClientSettings.Instance.IsRtl())
            {
                FlowDirection = FlowDirection.LeftToRight;
            }
        }

        #endregion

        /// <summary>
        /// ValidateAccessCode and txtCode_TextChanged dereference this without a null check, so it
        /// must be set before text is typed or validation starts.
        /// </summary>
        public AccessCodeItem BoundCode
        {
            get { return (AccessCodeItem)GetValue(BoundCodeProperty); }
            set { SetValue(BoundCodeProperty, value); }
        }

        /// <summary>
        /// asynchronously validates the access code currently set 'BoundCode' object.
        /// </summary>
        public async void ValidateAccessCode(WebProxy proxy)
        {
            // Validate input
            // Nothing typed yet leaves the code null, which counts as blank too.
            if (BoundCode.AccessCode.IsBlank())
            {
                BoundCode.Message = GlobalRsrc.AccessCodeCannotBeEmpty;
                return;
            }

            // Status
            AcProgress.Visibility = Visibility.Visible;
            // Rejects the code if it contains any of the listed symbol characters; the progress
            // indicator has just been shown, so it is hidden again before returning.
            if (Regex.IsMatch(BoundCode.AccessCode, @"[<>\\\~!@#$%^*()_+{}:|\""?`;',./[\]]+"))
            {
                BoundCode.Message = GlobalRsrc.AccessCodeInvalidChars;
                AcProgress.Visibility = Visibility.Hidden;
                return;
            }

            try
            {
                // Send request
                string language = Global.ClientSettings.Instance.CurrentLanguagePrefix;
                long systemUserId = BoundCode.UserId;
                string accessCode = BoundCode.AccessCode;
                // The await resumes on the UI context, so the control's elements can be updated
                // directly afterwards; the user id and code were read before the call.
                XmlDataResponse response = await RepositoryFactory.Instance.CreateAccessCodeRepository(proxy).ValidateAccessCode(systemUserId, accessCode, language);
                AcProgress.Visibility = Visibility.Hidden;

                // A null response skips the field updates but still raises GoForward below, while
                // a response without a data element returns early without raising it.
                if (response != null)
                {
                    XElement element = response.Data.Element("data");
                    if (element == null) return;
                    string msgId = element.Attribute("msgId").GetValue();
                    BoundCode.MessageId = msgId;
                    // For example, msgId "12" and msg "OK" give the message "(12) OK".
                    BoundCode.Message = string.Format("({0}) {1}", msgId, element.Attribute("msg").GetValue());
                    BoundCode.Id = element.Attribute("codeId").GetValue<long>();
                    BoundCode.UserCodeId = element.Attribute("userCodeId").GetValue<long>();
                    BoundCode.Available = element.Attribute("available").GetValue<long>();
                    BoundCode.Used = element.Attribute("used").GetValue<long>();
                    BoundCode.IsAda = element.Attribute("isADA").GetValue<bool>(); // Is this an Access-Code for Highlighting-tools en ADA
                    // Stored in the shared client settings as well, so the ADA state stays
                    // available outside this control.
                    Global.ClientSettings.Instance.IsAdaEnabled = BoundCode.IsAda;
                }

                RaiseEvent(new RoutedEventArgs(GoForwardEvent, this));
            }
            catch (Exception e)
            {
                // On any failure the progress is hidden, the error is logged and shown in a modal
                // dialog, and GoForward is not raised.
                AcProgress.Visibility = Visibility.Hidden;
                LoggingService.Instance.GetLogger(typeof(AccessCodeControl)).LogE("AccessCodeControl.OnValidateDb() service", e);
                DialogFactory.CreateErrorDialog("An error occured while attempting to validate your access code. Please try again or contact ObviVan Support if persists.", e, "2658", true).ShowDialog();
            }
        }

        public event RoutedEventHandler GoForward
        {
            add { AddHandler(GoForwardEvent, value); }
            remove { RemoveHandler(GoForwardEvent, value); }
        }

        /// <summary>
        /// Dims a hovered image to 70% opacity; img_MouseLeave restores full opacity.
        /// </summary>
        private void img_MouseEnter(object sender, MouseEventArgs e)
        {
            var img = sender as Image;
            if (img != null) img.Opacity = 0.7;
        }

        private void img_MouseLeave(object sender, MouseEventArgs e)
        {
            var img = sender as Image;
            if (img != null) img.Opacity = 1;
        }

        private void txtCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trimming here means leading or trailing spaces never reach the blank check, the
            // character check or the request.
            BoundCode.AccessCode = TxtCode.Text.Trim();
        }

        /// <summary>
        /// Behavior for ACProgress Visibility
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void acProgress_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The info image is shown only while the progress Viewbox is Hidden; for any other
            // progress visibility, including Visible, it is hidden.
            ImgInfo.Visibility = ((Viewbox) sender).Visibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            // Skips raising when nothing is subscribed.
            if (BtnActivateClick != null)
            {
                BtnActivateClick(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Senders that are not an AccessCodeControl are ignored; setting DataContext makes
        /// bindings inside the control resolve against the new item.
        /// </summary>
        public static void OnBoundCodeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as AccessCodeControl;
            if (control != null) control.DataContext = args.NewValue;
        }
    }
}
