/*
 * Lets a signed-in user narrow a choice through cascading lists of language, category, product,
 * mode and test, then pick questions and open the code editor with that choice. Each list comes
 * from the validation-tool repository with a placeholder of Id -1 at index 0, and a change in one
 * list clears or refills the next while storing the pick in SelectedData. On load, languages and
 * categories are bound, then TrySelectItems replays either the earlier SelectedData (when coming
 * back) or the values carried in CommObject, binding each level before selecting in it. The _ready
 * and _eventsReady flags are raised only at the end of load, so the selection handlers ignore the
 * changes that replay makes. Leaving through the editor sets _goNext; any other close shows the
 * login window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using log4net.Util;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.VTool;
using RALBETO.Client.ObviVan.Presentation;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Models.Enum;
using Image = System.Windows.Controls.Image;
using Window = System.Windows.Window;
using System.Xml.Linq;

namespace RALBETO.Client.ObviVan.PresentationVt
{
    /// <summary>
    /// Interaction logic for VToolQuestionsSelection.xaml
    /// </summary>
    public partial class VToolQuestionsSelection
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(VToolQuestionsSelection));
        /// <summary>
        /// Set only by the injecting constructor; when it is null, VtServiceContext builds a new
        /// repository on every read.
        /// </summary>
        private readonly IValidationToolRespository _vtServiceContext;

        /// <summary>
        /// Both flags stay false until Loaded finishes, and every selection and mode handler
        /// returns at once while either is false.
        /// </summary>
        private bool _eventsReady;
        private bool _ready;
        /// <summary>
        /// Fetched from the server when a test is chosen. Kahoot and GFactoring make the buttons
        /// take every question in the grid instead of the selection, and the value is handed to the
        /// code editor.
        /// </summary>
        private ETestRunType _selectedTestRunType;
        /// <summary>
        /// When true, closing the window skips the logout path in the Closing handler.
        /// </summary>
        private bool _goNext;

        public VToolQuestionsSelection()
        {
            #region Initial
            // The resource manager is registered and switched to the client culture before
            // InitializeComponent builds the XAML.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);
            #endregion Initial

            InitializeComponent();

            // Shows the parent culture's native name; for example, a culture "fr-FR" has the
            // parent "fr", which shows as "français".
            LanguageText.Text = ClientSettings.Instance.Culture.Parent.NativeName;

            _selectedTestRunType = ETestRunType.Classic;
            _ready = _eventsReady = false;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so resources, XAML and the flags are set up
        /// before the repository is stored.
        /// </summary>
        public VToolQuestionsSelection(IValidationToolRespository vtServiceRepository)
            : this()
        {
            _vtServiceContext = vtServiceRepository;
        }

        public int CommArgAllowCount { get; set; }

        public int CommArgSuccessCount { get; set; }

        public IValidationToolRespository VtServiceContext
        {
            get
            {
                // Without an injected repository, each read creates a fresh instance on the user
                // proxy, so no repository state is shared between calls.
                return _vtServiceContext ?? new ValidationToolRespository(CommObject.UserProxyDataHandler.Proxy);
            }
        }

        /// <summary>
        /// Index 0 is the placeholder, so an index below 1 means no real category is chosen.
        /// </summary>
        private async void CategoryCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_eventsReady || !_ready || CategoryCombo.SelectedIndex < 1)
            {
                // A product list with more than one entry is emptied, placeholder included; a list
                // holding only the placeholder is left alone.
                if (ProductCombo.ItemsSource != null && ((ObservableCollection<ProductItem>)ProductCombo.ItemsSource).Count > 1)
                {
                    ((ObservableCollection<ProductItem>)ProductCombo.ItemsSource).Clear();
                }

                return;
            }

            // The placeholder has Id -1, so the Id check filters it out as well.
            if (CategoryCombo.SelectedItem is CategoryItem category && category.Id > 0)
            {
                SelectedData.CategoryValue = category;
                await BindProducts();
            }
        }

        private void EditQuestionCmd_Click(object sender, RoutedEventArgs e)
        {
            // Set before any checks, so even a click that stops early keeps a later close from
            // logging out.
            _goNext = true;
            // For run types other than Kahoot and GFactoring, an empty grid selection stops here
            // with an error dialog.
            if (QuestionsDataGrid.SelectedItems != null
                && _selectedTestRunType != ETestRunType.Kahoot
                && _selectedTestRunType != ETestRunType.GFactoring
                && (QuestionsDataGrid.SelectedItems == null || QuestionsDataGrid.SelectedItems.Count <= 0))
            {
                DialogFactory.CreateErrorDialog("Please select a question from the list.", "0000", true).ShowDialog();
                return;
            }

            var ids = new List<int>();
            // These two run types send every question in the grid, whatever is selected.
            if (_selectedTestRunType == ETestRunType.GFactoring || _selectedTestRunType == ETestRunType.Kahoot)
            {
                ids.AddRange(((ObservableCollection<QuestionItem>) QuestionsDataGrid.ItemsSource).Select(item => item.Id));
            }
            else if (QuestionsDataGrid.SelectedItems != null)
            {
                foreach (var item in QuestionsDataGrid.SelectedItems)
                {
                    ids.Add(((QuestionItem)item).Id);
                }
            }

            // An empty list ends the click silently, for example when a Kahoot test has an empty
            // grid.
            if (ids.Count < 1)
            {
                return;
            }

            // For ids 5 and 9 the result is <t><q id="5"/><q id="9"/></t>, and it is stored even
            // before the null check.
            var xml = CreateQuestionsIdsGuide(ids);
            SelectedData.QuestionIdsXml = xml;
            if (xml == null)
            {
                return;
            }

            // A checked training radio gives mode 1; any other state gives mode 2.
            SelectedData.Mode = (short)(TrainingRadio.IsChecked == true ? 1 : 2);
            // The editor opens only when all four levels hold a real item with a positive Id;
            // otherwise the click does nothing more.
            if (SelectedData.LanguageValue != null && SelectedData.LanguageValue.Id > 0
                && SelectedData.CategoryValue != null && SelectedData.CategoryValue.Id > 0
                && SelectedData.ProductValue != null && SelectedData.ProductValue.Id > 0
                && SelectedData.TestValue != null && SelectedData.TestValue.Id > 0)
            {
                // The editor's run flag comes from CommObject.AllowGoForward here, while the
                // take-test button always passes true.
                SelectedData.Questions = null;
                NavigateToCodeEditor(SelectedData, CommObject.AllowGoForward);
            }
        }

        private void HelpCmd_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the help address through the shell and then minimises this window.
            Process.Start(new ProcessStartInfo(ClientUri.Instance.UriHelp));
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The question list depends on both the test and the language prefix, so a new language
        /// reloads the questions.
        /// </summary>
        private async void LanguageCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_eventsReady || !_ready || LanguageCombo.SelectedIndex < 1)
            {
                return;
            }

            try
            {
                var language = LanguageCombo.SelectedItem as LanguageItem;

                if (language == null || language.Id <= 0)
                {
                    return;
                }

                {
                    SelectedData.LanguageValue = language;
                    // Also published in the application-wide properties under
                    // "SelectedLanguageItem". Any failure is only logged.
                    Application.Current.Properties["SelectedLanguageItem"] = SelectedData.LanguageValue;
                    await BindQuestions();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("VToolQuestionsSelection.LanguageCombo_SelectionChanged()", ex);
            }
        }

        private async void ModeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (!_eventsReady || !_ready)
            {
                return;
            }

            // Radios can fire during XAML setup before Loaded creates SelectedData, so a null
            // SelectedData is ignored.
            if (SelectedData == null)
            {
                return;
            }

            SelectedData.Mode = (short)(TrainingRadio.IsChecked == true ? 1 : 2);
            // The test list is fetched per product and mode, so switching mode refetches it.
            await BindTests();
        }

        private async void ProductCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_eventsReady || !_ready || ProductCombo.SelectedIndex < 1)
            {
                // Deselecting the product empties a test list that has more than its placeholder.
                if (TestCombo.ItemsSource != null && ((ObservableCollection<TestItem>)TestCombo.ItemsSource).Count > 1)
                {
                    ((ObservableCollection<TestItem>)TestCombo.ItemsSource).Clear();
                }

                return;
            }

            try
            {
                var product = ProductCombo.SelectedItem as ProductItem;

                if (product != null && product.Id > 0)
                {
                    SelectedData.ProductValue = product;
                    // A checked testing radio gives mode 2, anything else 1, which matches the
                    // mapping used elsewhere while exactly one radio is checked.
                    SelectedData.Mode = (short)(TestingRadio.IsChecked == true ? 2 : 1);
                    await BindTests();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("VToolQuestionsSelection.ProductCombo_SelectionChanged()", ex);
            }
        }

        private async void TestCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_eventsReady || !_ready || TestCombo.SelectedIndex < 1)
            {
                // Deselecting the test empties the question grid and refreshes it so the rows
                // disappear.
                if (QuestionsDataGrid.ItemsSource != null && ((ObservableCollection<QuestionItem>)QuestionsDataGrid.ItemsSource).Count > 0)
                {
                    ((ObservableCollection<QuestionItem>)QuestionsDataGrid.ItemsSource).Clear();
                    QuestionsDataGrid.Items.Refresh();
                }

                return;
            }

            try
            {
                if (TestCombo.SelectedItem is TestItem test)
                {
                    SelectedData.TestValue = test;
                    // The run type is fetched before the questions are bound, so the buttons
                    // already see the right type when the grid fills.
                    _selectedTestRunType = await GetTestType(SelectedData.TestValue.Id);
                    await BindQuestions();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("VToolQuestionsSelection.TestCombo_SelectionChanged()", ex);
            }
        }

        private void VToolQuestionsSelection_Closing(object sender, CancelEventArgs e)
        {
            if (!_goNext)
            {
                // Any close not caused by moving to the editor shows the login window.
                GotoLogout();
            }
        }

        private async void VToolQuestionsSelection_Loaded(object sender, RoutedEventArgs e)
        {
            // When coming back from the editor, moving forward is turned off, so the replay below
            // reselects earlier items without jumping straight back to the editor.
            if (CommObject != null && CommObject.AllowGoBackward && CommObject.CanGoBackward)
            {
                CommObject.AllowGoForward = false;
            }

            if (SelectedData == null)
            {
                SelectedData = new WrapData();
            }

            // && runs BindCategory only after BindLanguages. Both return true on every path shown,
            // even after an error dialog, so the replay always runs.
            if (await BindLanguages() && await BindCategory())
            {
                await TrySelectItems();
            }

            BindUser();
            SwitchServer();

            // Raised last, so the replay's SelectedIndex changes do not trigger the cascading
            // handlers.
            _ready = true;
            _eventsReady = true;
        }

        /// <summary>
        /// Categories depend on no other choice, so a list that is already filled is kept.
        /// </summary>
        private async Task<bool> BindCategory()
        {
            try
            {
                if (CategoryCombo.ItemsSource != null && ((ObservableCollection<CategoryItem>)CategoryCombo.ItemsSource).Count > 0)
                {
                    return true;
                }

                var query = await VtServiceContext.GetCategories();

                // Sorted by name, with the placeholder inserted at 0 and selected; on error a
                // dialog is shown and the method still returns true.
                var categoryItems = query.OrderBy(c => c.Name).ToList();
                categoryItems.Insert(0, new CategoryItem(-1, "Select Category", 0));

                CategoryCombo.DisplayMemberPath = "Name";
                CategoryCombo.ItemsSource = new ObservableCollection<CategoryItem>(categoryItems);
                CategoryCombo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                _logger.Error("BindCategory", ex);
                DialogFactory.CreateErrorDialog("BindCategory", ex, "01001", true).ShowDialog();
            }
            return true;
        }

        /// <summary>
        /// When the list already holds real languages, only the questions are reloaded.
        /// </summary>
        private async Task<bool> BindLanguages()
        {
            try
            {
                if (LanguageCombo.ItemsSource != null && ((ObservableCollection<LanguageItem>)LanguageCombo.ItemsSource).Count > 1)
                {
                    return await BindQuestions();
                }

                var query = await VtServiceContext.GetCultures();

                // Languages keep the server's order and are not sorted, unlike the other lists.
                var languageItems = query.ToList();
                languageItems.Insert(0, new LanguageItem(-1, "Select Language", string.Empty));

                LanguageCombo.DisplayMemberPath = "Name";
                LanguageCombo.ItemsSource = new ObservableCollection<LanguageItem>(languageItems);
                LanguageCombo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                _logger.Error("Bindlanguages", ex);
                DialogFactory.CreateErrorDialog("Bindlanguages", ex, "01000", true).ShowDialog();
            }
            return true;
        }

        private async Task<bool> BindProducts()
        {
            // The placeholder's Id of -1 passes this check; the category handler filters it out
            // before calling.
            if (SelectedData == null || SelectedData.CategoryValue == null || SelectedData.CategoryValue.Id == 0)
            {
                return true;
            }

            try
            {
                // The old collection is emptied before the await and then replaced by a new one,
                // so the combo shows nothing while the fetch runs.
                if (ProductCombo.ItemsSource != null)
                {
                    ((ObservableCollection<ProductItem>)ProductCombo.ItemsSource).Clear();
                }

                var query = await VtServiceContext.GetProducts(SelectedData.CategoryValue.Id);
                var productItems = query.OrderBy(p => p.Name).ToList();
                productItems.Insert(0, new ProductItem(-1, "Select Product"));

                ProductCombo.DisplayMemberPath = "Name";
                ProductCombo.ItemsSource = new ObservableCollection<ProductItem>(productItems);
                ProductCombo.SelectedIndex = 0;


            }
            catch (Exception ex)
            {
                _logger.Error("BindProducts", ex);
                DialogFactory.CreateErrorDialog("BindProducts", ex, "01002", true).ShowDialog();
            }
            return true;
        }

        private async Task<bool> BindQuestions()
        {
            // Questions need a chosen test and a language with a non-blank prefix; without them
            // the grid is left unchanged.
            if (SelectedData.TestValue == null || SelectedData.TestValue.Id == 0 || SelectedData.LanguageValue == null
                || SelectedData.LanguageValue.Id == 0 || string.IsNullOrWhiteSpace(SelectedData.LanguageValue.Prefix))
            {
                return true;
            }

            try
            {
                if (QuestionsDataGrid.ItemsSource != null)
                {
                    ((ObservableCollection<QuestionItem>)QuestionsDataGrid.ItemsSource).Clear();
                }

                // The grid gets no placeholder row; every row is a real question for this test and
                // language.
                var query = await VtServiceContext.GetQuestionNamesForTestAsync(SelectedData.TestValue.Id, SelectedData.LanguageValue.Prefix);

                QuestionsDataGrid.ItemsSource = new ObservableCollection<QuestionItem>(query);
                QuestionsDataGrid.Items.Refresh();
            }
            catch (Exception ex)
            {
                _logger.ErrorExt("BindQuestionsDataGrid", ex);
                DialogFactory.CreateErrorDialog("ObviVan Validation Tool 4", ex, "0000", true).ShowDialog();
            }
            return true;
        }

        private async Task<bool> BindTests()
        {
            // Only modes 1 and 2 are fetched; any other mode leaves the test list unchanged.
            if (SelectedData == null || SelectedData.ProductValue == null || SelectedData.ProductValue.Id == 0 || SelectedData.Mode < 1 || SelectedData.Mode > 2)
            {
                return true;
            }

            try
            {
                if (TestCombo.ItemsSource != null)
                {
                    ((ObservableCollection<TestItem>)TestCombo.ItemsSource).Clear();
                }

                var query = await VtServiceContext.GetTests(SelectedData.ProductValue.Id, SelectedData.Mode);
                var testItems = query.OrderBy(t => t.Name).ToList();
                testItems.Insert(0, new TestItem(-1, "Select Test", string.Empty));

                TestCombo.DisplayMemberPath = "Name";
                TestCombo.ItemsSource = new ObservableCollection<TestItem>(testItems);
                TestCombo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                _logger.Error("BindTests", ex);
                DialogFactory.CreateErrorDialog("BindTests", ex, "01003", true).ShowDialog();
            }
            return true;
        }

        private void BindUser()
        {
            // With no signed-in user, an error dialog is shown and then the login window.
            if (UserSigned != null)
            {
                UserNameText.Text = UserSigned.Firstname + " " + UserSigned.Lastname;
            }
            else
            {
                DialogFactory.CreateErrorDialog("No user signed", "5656", true).ShowDialog();
                GotoLogout();
            }
        }

        /// <summary>
        /// Returns null for a null or empty list; duplicate ids become repeated q elements, in the
        /// given order.
        /// </summary>
        private XElement CreateQuestionsIdsGuide(ICollection<int> ids)
        {
            if (ids == null || ids.Count <= 0)
            {
                return null;
            }

            var guide = new XElement("t");
            foreach (var qId in ids)
            {
                guide.Add(new XElement("q", new XAttribute("id", qId.ToString())));
            }

            return guide;
        }

        private async Task<ETestRunType> GetTestType(int testId)
        {
            try
            {
                var testType = await VtServiceContext.GetTestTypeAsync(testId);
                // A result of -1 means no type was found and falls back to Classic; any other
                // integer is cast as it is, even one with no named member.
                if (testType != -1)
                {
                    return (ETestRunType)testType;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorExt("GetTestType", ex);
                // Failures are logged and also give Classic, so callers never see an exception
                // from here.
                return ETestRunType.Classic;
            }

            return ETestRunType.Classic;
        }

        private void NavigateToCodeEditor(WrapData wrap, bool runTheTest = false)
        {
            // Going backward is enabled so the editor can return here and the replay will restore
            // SelectedData.
            CommObject.AllowGoBackward = true;
            // The editor gets the same repository, the run flag, the run type, and the shared
            // SelectedData, user and CommObject.
            Window window = new CodeEditor(VtServiceContext, runTheTest, _selectedTestRunType)
            {
                SelectedData = wrap,
                UserSigned = UserSigned,
                CommObject = CommObject
            };
            window.Show();
            // Set before Close so the Closing handler does not open the login window as well.
            _goNext = true;
            Close();
        }

        private void GotoLogout()
        {
            var window = new Login();
            window.CommObject = CommObject;
            // The shared CommObject has its test id, code, username and password cleared before
            // the login window uses it.
            window.CommObject.TestID = 0;
            window.CommObject.Code = string.Empty;
            window.CommObject.Username = string.Empty;
            window.CommObject.Password = string.Empty;
            window.Show();
        }

        protected void SwitchServer()
        {
            // The version text is set even when CommObject is null.
            VersionText.Text = "ObviVan RALBETO Validation Tool v." + ClientSettings.Instance.ShortVersion;
            VersionText.ToolTip = "ObviVan RALBETO Validation Tool v." + ClientSettings.Instance.ShortVersion;

            if (CommObject == null)
            {
                return;
            }

            // The main server shows no label; the mirror and any other value each show a fixed
            // label.
            switch (CommObject.Server)
            {
                case EClientServer.Main:
                    ServerText.Text = string.Empty;
                    break;
                case EClientServer.Mirror:
                    ServerText.Text = "MIRROR";
                    break;
                default:
                    ServerText.Text = "INVALID SERVER";
                    break;
            }
        }

        /// <summary>
        /// Coming back, the category saved in SelectedData is matched by Id; otherwise
        /// CommObject.Category is used, where 0 means none.
        /// </summary>
        private bool TrySelectCommObjectCategory()
        {
            try
            {
                CategoryItem cItem;
                if (CommObject.CanGoBackward)
                {
                    if (SelectedData.CategoryValue == null || SelectedData.CategoryValue.Id == 0)
                    {
                        return false;
                    }

                    var selItem = ((ObservableCollection<CategoryItem>)CategoryCombo.ItemsSource).FirstOrDefault(
                         e => e.Id == SelectedData.CategoryValue.Id);

                    if (selItem == null)
                    {
                        return false;
                    }

                    // The saved SelectedData already holds this category, so only the combo index
                    // needs setting here.
                    CategoryCombo.SelectedIndex = ((ObservableCollection<CategoryItem>)CategoryCombo.ItemsSource).IndexOf(selItem);
                    return true;
                }

                if (CommObject.Category == 0)
                {
                    return false;
                }
                else
                {
                    cItem = ((ObservableCollection<CategoryItem>)CategoryCombo.ItemsSource).FirstOrDefault(
                         e => e.Id == CommObject.Category);
                }

                if (cItem == null)
                {
                    return false;
                }

                // SelectedData is set directly because the category handler is still off during
                // load.
                SelectedData.CategoryValue = cItem;
                CategoryCombo.SelectedIndex = ((ObservableCollection<CategoryItem>)CategoryCombo.ItemsSource).IndexOf(cItem);
                return true;
            }
            catch (Exception ex)
            {
                // An exception gives false, which stops the replay at this level.
                _logger.Error("VToolQuestionsSelection.TrySelectCommObjectCategory()", ex);
            }

            return false;
        }

        private bool TrySelectCommObjectLanguage()
        {
            try
            {
                if (CommObject.CanGoBackward)
                {
                    if (SelectedData.LanguageValue == null || SelectedData.LanguageValue.Id == 0)
                    {
                        return false;
                    }

                    // Matching is case-insensitive containment, and the first hit wins; for
                    // example a saved prefix "en" matches the first list prefix that contains
                    // "en".
                    var selItem = ((ObservableCollection<LanguageItem>)LanguageCombo.ItemsSource).FirstOrDefault(
                        e => e.Prefix.ToLower().Contains(SelectedData.LanguageValue.Prefix.ToLower()));

                    if (selItem == null)
                    {
                        return false;
                    }

                    LanguageCombo.SelectedIndex = ((ObservableCollection<LanguageItem>)LanguageCombo.ItemsSource).IndexOf(selItem);
                    return true;
                }

                // Outside the coming-back case, the incoming TestLanguage is matched as it is
                // against the lower-cased list prefixes.
                LanguageItem lang = null;
                if (!string.IsNullOrWhiteSpace(CommObject.TestLanguage))
                {
                    // The list prefix is lower-cased here; SwitchServer lower-cases the incoming language.
                    lang = ((ObservableCollection<LanguageItem>)LanguageCombo.ItemsSource).FirstOrDefault(
                            e => e.Prefix.ToLower().Contains(CommObject.TestLanguage));
                }

                if (lang == null)
                {
                    return false;
                }

                SelectedData.LanguageValue = lang;
                LanguageCombo.SelectedIndex = ((ObservableCollection<LanguageItem>)LanguageCombo.ItemsSource).IndexOf(SelectedData.LanguageValue);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("VToolQuestionsSelection.TrySelectCommObjectLanguage()", ex);
            }

            return false;
        }

        private bool TrySelectCommObjectProduct()
        {
            try
            {
                ProductItem pItem;
                // Same two sources as for categories: the saved product by Id when coming back,
                // otherwise CommObject.Product, where 0 means none.
                if (CommObject.CanGoBackward)
                {
                    if (SelectedData.ProductValue == null || SelectedData.ProductValue.Id == 0)
                    {
                        return false;
                    }

                    var selItem = ((ObservableCollection<ProductItem>)ProductCombo.ItemsSource).FirstOrDefault(
                        e => e.Id == SelectedData.ProductValue.Id);

                    if (selItem == null)
                    {
                        return false;
                    }

                    ProductCombo.SelectedIndex = ((ObservableCollection<ProductItem>)ProductCombo.ItemsSource).IndexOf(selItem);
                    return true;
                }

                if (CommObject.Product == 0)
                {
                    return false;
                }
                pItem = ((ObservableCollection<ProductItem>)ProductCombo.ItemsSource).FirstOrDefault(
                    e => e.Id == CommObject.Product);

                if (pItem == null)
                {
                    return false;
                }

                // Stored directly, since the product handler does not run during load.
                SelectedData.ProductValue = pItem;
                ProductCombo.SelectedIndex = ((ObservableCollection<ProductItem>)ProductCombo.ItemsSource).IndexOf(pItem);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("VToolQuestionsSelection.TrySelectCommObjectProduct()", ex);
            }

            return false;
        }

        private void TrySelectCommObjectQuestions()
        {
            // Coming back, the earlier question ids are reselected in the grid and the method
            // stops without opening the editor.
            if (CommObject.AllowGoBackward && CommObject.CanGoBackward
                && SelectedData.QuestionIds != null && SelectedData.QuestionIds.Count > 0)
            {
                var questions = (ObservableCollection<QuestionItem>)QuestionsDataGrid.ItemsSource;
                foreach (var id in SelectedData.QuestionIds)
                {
                    var question = questions.FirstOrDefault(q => q.Id == id);
                    if (question != null)
                    {
                        QuestionsDataGrid.SelectedItems.Add(question);
                    }
                }

                QuestionsDataGrid.Items.Refresh();
                return;
            }

            // Otherwise the ids to send are chosen here, in the same way as the buttons choose
            // them.
            var ids = new List<int>();
            var questionItems = (ObservableCollection<QuestionItem>)QuestionsDataGrid.ItemsSource;
            if (_selectedTestRunType == ETestRunType.GFactoring || _selectedTestRunType == ETestRunType.Kahoot)
            {
                ids.AddRange(questionItems.Select(item => item.Id));
            }
            else if (CommObject.QuestionIds != null)
            {
                // Incoming ids missing from the grid are dropped; for example ids 3, 7 and 12 with
                // a grid of 3 and 12 give 3 and 12.
                ids.AddRange(CommObject.QuestionIds.Where(item => questionItems.Any(q => q.Id == item)));
            }

            if (ids.Count < 1)
            {
                return;
            }

            var xml = CreateQuestionsIdsGuide(ids);
            SelectedData.QuestionIdsXml = xml;
            if (xml == null)
            {
                return;
            }

            // The editor opens on its own only when forward movement is allowed and all four
            // levels are set, so the run flag passed is true.
            if (CommObject.AllowGoForward && SelectedData.LanguageValue != null && SelectedData.LanguageValue.Id > 0
                && SelectedData.CategoryValue != null && SelectedData.CategoryValue.Id > 0
                && SelectedData.ProductValue != null && SelectedData.ProductValue.Id > 0
                && SelectedData.TestValue != null && SelectedData.TestValue.Id > 0)
            {
                NavigateToCodeEditor(SelectedData, CommObject.AllowGoForward);
            }
        }

        private bool TrySelectCommObjectTest()
        {
            try
            {
                TestItem tItem;
                // Same two sources as the other levels: the saved test by Id when coming back,
                // otherwise CommObject.TestID, where 0 means none.
                if (CommObject.CanGoBackward)
                {
                    if (SelectedData.TestValue == null || SelectedData.TestValue.Id == 0)
                    {
                        return false;
                    }

                    var selItem = ((ObservableCollection<TestItem>)TestCombo.ItemsSource).FirstOrDefault(
                        e => e.Id == SelectedData.TestValue.Id);

                    if (selItem == null)
                    {
                        return false;
                    }

                    TestCombo.SelectedIndex = ((ObservableCollection<TestItem>)TestCombo.ItemsSource).IndexOf(
                        selItem);
                    return true;
                }

                if (CommObject.TestID == 0)
                {
                    return false;
                }
                    
                tItem = ((ObservableCollection<TestItem>)TestCombo.ItemsSource).FirstOrDefault(
                    e => e.Id == CommObject.TestID);

                if (tItem == null)
                {
                    return false;
                }

                // Stored directly, since the test handler is off during load.
                SelectedData.TestValue = tItem;
                TestCombo.SelectedIndex = ((ObservableCollection<TestItem>)TestCombo.ItemsSource).IndexOf(tItem);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("VToolQuestionsSelection.TrySelectCommObjectTest()", ex);
            }

            return false;
        }

        private async Task TrySelectItems()
        {
            // Each level is selected only after its list is bound, and any failed step ends the
            // replay with later levels left at their placeholders.
            if (!TrySelectCommObjectLanguage()
                || !TrySelectCommObjectCategory())
            {
                return;
            }

            // Products can be fetched only now, because BindProducts reads the category selected
            // just above.
            await BindProducts();

            if (!TrySelectCommObjectProduct())
            {
                return;
            }

            // On return the mode chosen before is kept. Otherwise only modes 1 (training) and 2
            // (testing) are accepted; any other value falls back to training. Setting a radio here
            // does not trigger a rebind, because the event flags are still false during load.
            SelectedData.Mode = CommObject.CanGoBackward ? SelectedData.Mode : CommObject.Mode == 1 || CommObject.Mode == 2 ? (short)CommObject.Mode : (short)1;
            if (SelectedData.Mode == 1)
                TrainingRadio.IsChecked = true;
            else
                TestingRadio.IsChecked = true;

            // BindTests reads the product and mode set above.
            await BindTests();

            if (!TrySelectCommObjectTest())
            {
                return;
            }

            // The test's change handler is still off, so the run type is resolved here.
            _selectedTestRunType = await GetTestType(SelectedData.TestValue.Id);
            await BindQuestions();

            // Questions are preselected only when the incoming state carries question ids, or on
            // return from the editor, and the grid is not empty.
            if ((CommObject.QuestionIds != null || CommObject.CanGoBackward) && ((ObservableCollection<QuestionItem>)QuestionsDataGrid.ItemsSource).Count > 0)
            {
                TrySelectCommObjectQuestions();
            }
        }

        private void TakeTestCmd_OnClick(object sender, RoutedEventArgs e)
        {
            // Same flow as the edit button, except that the editor is told not to stop and the run
            // flag is always true.
            _goNext = true;
            if (QuestionsDataGrid.SelectedItems != null
                && _selectedTestRunType != ETestRunType.Kahoot
                && _selectedTestRunType != ETestRunType.GFactoring
                && (QuestionsDataGrid.SelectedItems == null || QuestionsDataGrid.SelectedItems.Count <= 0))
            {
                DialogFactory.CreateErrorDialog("Please select a question from the list.", "0000", true).ShowDialog();
                return;
            }

            var ids = new List<int>();
            if (_selectedTestRunType == ETestRunType.GFactoring || _selectedTestRunType == ETestRunType.Kahoot)
            {
                ids.AddRange(((ObservableCollection<QuestionItem>)QuestionsDataGrid.ItemsSource).Select(item => item.Id));
            }
            else if (QuestionsDataGrid.SelectedItems != null)
            {
                foreach (var item in QuestionsDataGrid.SelectedItems)
                {
                    ids.Add(((QuestionItem)item).Id);
                }
            }

            if (ids.Count < 1)
            {
                return;
            }

            var xml = CreateQuestionsIdsGuide(ids);
            SelectedData.QuestionIdsXml = xml;
            if (xml == null)
            {
                return;
            }

            SelectedData.Mode = (short)(TrainingRadio.IsChecked == true ? 1 : 2);
            if (SelectedData.LanguageValue != null && SelectedData.LanguageValue.Id > 0
                && SelectedData.CategoryValue != null && SelectedData.CategoryValue.Id > 0
                && SelectedData.ProductValue != null && SelectedData.ProductValue.Id > 0
                && SelectedData.TestValue != null && SelectedData.TestValue.Id > 0)
            {
                SelectedData.Questions = null;
                // Cleared on the shared CommObject before navigation, so the editor opened next
                // reads false.
                CommObject.StopAtCodeEditor = false;
                NavigateToCodeEditor(SelectedData, true);
            }
        }
    }
}
