using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Entities.Response;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using RALBETO.Client.ObviVan.Controls;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for TestSelectionControl.xaml
    /// </summary>
    public partial class TestSelectionControl : UserControl
    {
        /// <summary>
        /// Binding propery that holds a access code to be displayed and selected
        /// </summary>
        public static readonly DependencyProperty BoundGenericProperty =
            DependencyProperty.Register("BoundGeneric", typeof(GenericItem), typeof(TestSelectionControl),
                new FrameworkPropertyMetadata(OnBoundGenericChanged));

        /// <summary>
        /// Access code item bound to the control
        /// </summary>
        public GenericItem BoundGeneric
        {
            // Both bound properties write DataContext, so whichever of BoundGeneric or
            // BoundProduct was set last decides what the bindings see.
            get => (GenericItem)GetValue(BoundGenericProperty);
            set => SetValue(BoundGenericProperty, value);
        }

        /// <summary>
        /// Binding propery that holds a Product to be displayed and selected
        /// </summary>
        public static readonly DependencyProperty BoundProductProperty =
            DependencyProperty.Register("BoundProduct", typeof(ProductItem), typeof(TestSelectionControl),
                new FrameworkPropertyMetadata(OnBoundProductChanged));

        /// <summary>
        /// Product item bound to the control
        /// </summary>
        public ProductItem BoundProduct
        {
            get => (ProductItem)GetValue(BoundProductProperty);
            set => SetValue(BoundProductProperty, value);
        }

        /// <summary>
        /// TestSelectionControl Class constructor
        /// </summary>
        public TestSelectionControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Event raised when the select button is clicked
        /// </summary>
        public event RoutedEventHandler Select_Click;

        /// <summary>
        /// Event raised when the select button is clicked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args</param>
        private void OnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Listeners receive this control as sender with fresh args, not the original button
            // args.
            if (Select_Click != null)
                Select_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Reverses the invisibility of the validation spinner in order to sow the information icon of the product
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args</param>
        private void spinnerProgress_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The info image is shown only when the spinner is exactly Hidden; Collapsed or
            // Visible both hide the image.
            imgInfo.Visibility = ((Viewbox)sender).Visibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Access x code options context to query about the access code selected
        /// </summary>
        public IAccessCodeRepository AccessCodeContext =>
                    _accessCodeContext ?? new AccessCodeRepository(null);
        /// <summary>
        /// When this field is null, each read of AccessCodeContext creates a new repository, so no
        /// instance is kept between calls.
        /// </summary>
        IAccessCodeRepository _accessCodeContext;

        /// <summary>
        /// Handler when the bound access code has changed
        /// </summary>
        /// <param name="sender">This dependency object</param>
        /// <param name="args">This dependency object event args</param>
        public static void OnBoundGenericChanged(DependencyObject sender,
                                                    DependencyPropertyChangedEventArgs args)
        {
            (sender as TestSelectionControl).DataContext = args.NewValue;
        }

        /// <summary>
        /// Handler when the bound Product has changed
        /// </summary>
        /// <param name="sender">This dependency object</param>
        /// <param name="args">This dependency object event args</param>
        public static void OnBoundProductChanged(DependencyObject sender,
                                                 DependencyPropertyChangedEventArgs args)
        {
            (sender as TestSelectionControl).DataContext = args.NewValue;
        }

        /// <summary>
        /// requests access code options via x code
        /// </summary>
        /// <returns>xml data with the availale test access x code options</returns>
        private async Task<XElement> OnGetData(long userId, long codeId, string lang, WebProxy proxy)
        {
            XElement xGetTests;
            // API Call
            try
            {
                // The proxy argument is not passed on; the request uses only user, code and
                // language.
                XmlDataResponse response = await AccessCodeContext.GetPracticeTests(userId, codeId, lang);
                xGetTests = response.Data;
            }
            catch (System.Exception ex)
            {
                // Any failure shows a modal error dialog and then returns an empty Tests element,
                // so the caller always gets a non-null element.
                DialogFactory.CreateErrorDialog("Get access code practice test error", ex, "65646", true).ShowDialog();
                xGetTests = new XElement("Tests");
            }

            return xGetTests;
        }

        /// <summary>
        /// Loads the practice tests available for the bound access code
        /// </summary>
        /// <param name="proxy"></param>
        private async void OnPopulateGetPracticeTests(WebProxy proxy)
        {
            // Reading BoundGeneric here, outside the try, means a null bound item throws on the UI
            // thread of an async void method instead of reaching the catch below.
            long user = BoundGeneric.UserId;
            long code = BoundGeneric.CodeId;
            try
            {
                user = BoundGeneric.UserId;
                code = BoundGeneric.CodeId;
                string lang = ClientSettings.Instance.CurrentLanguagePrefix;

                // Execution resumes on the UI thread after the await, which is why the spinner and
                // text block can be set directly afterward.
                XElement xGetTests = await OnGetData(user, code, lang, proxy); 

                // Hiding the spinner triggers spinnerProgress_IsVisibleChanged, which brings the
                // info image back.
                spinnerProgress.Visibility = Visibility.Hidden;
                XElement xTest = xGetTests.Element("xTests");
                if (xTest != null)
                {
                    XElement branchTag = xTest.Element("Products");
                }
                // The whole returned XML, or the empty Tests element after an error, is shown as
                // the message text.
                txtCodeMsg.Text = xGetTests.ToString();

            }
            catch (Exception ex)
            {

                // This catch keeps exceptions after the await from escaping the async void method
                // and ending the process.
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Shows the spinner and loads the practice tests
        /// </summary>
        /// <param name="proxy"></param>
        private void OnValidateFormat(WebProxy proxy)
        {
            // The spinner is shown before loading starts; the load runs without being awaited, so
            // this method returns at once.
            spinnerProgress.Visibility = Visibility.Visible;
            OnPopulateGetPracticeTests(proxy);
        }
    }
}
