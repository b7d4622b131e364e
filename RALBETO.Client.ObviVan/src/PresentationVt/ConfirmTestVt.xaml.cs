#region Includes
using System;
using System.Windows;
using log4net;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Presentation;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.Models.Enum;

#endregion // Includes

namespace RALBETO.Client.ObviVan.PresentationVt
{
    /// <summary>
    /// ConfirmTestVt.xaml Logica de interaccion
    /// </summary>
    public partial class ConfirmTestVt : PageBase
    {
        #region Variables Locales & Globales

        /// <summary>
        /// Varible para gestionar informacion de registro de errores de log4net.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(Login));

        /// <summary>
        /// Variable que representa que la pantalla mostrará la página de confirmación de test y se detendrá.
        /// </summary>
        private readonly bool _stopHere;

        /// <summary>
        /// Mensaje cuando ocurre un error del cliente.
        /// </summary>
        private readonly string _strClientError;

        /// <summary>
        /// Titulo de la pantalla.
        /// </summary>
        private readonly string _strTitle;

        /// <summary>
        /// Variable con los datos del test seleccionado de acuerdo a la busqueda realizada.
        /// </summary>
        private UserTest _selectedTest;
        public IValidationToolRespository VtServiceRepository { get; set; }

        #endregion // Variables Locales & Globales

        #region Constructores

        /// <summary>
        /// Constructor de la pantalla de confirmación del test
        /// </summary>
        /// <param name="repository">Servicio del repositorio empleado</param>
        /// <param name="stopAtConfirmTest">Verdadero para detenerse en la página de confirmación</param>
        public ConfirmTestVt(IValidationToolRespository repository, bool stopAtConfirmTest = false)
        {
            VtServiceRepository = repository;

            //Resources
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
            // The culture is set before the strings below are read, so the title and error text
            // come out in the client's language.
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);
            _strTitle = ResourceManagerService.GetResourceString("GlobalRsrc", "titleTestSelection");
            _strClientError = ResourceManagerService.GetResourceString("GlobalRsrc", "txtClientError");
            _stopHere = stopAtConfirmTest;

            // InitializeComponent runs last, after the repository and strings are set, so handlers
            // that fire during loading see them.
            this.InitializeComponent();
        }

        #endregion // Constructores

        #region Eventos

        /// <summary>
        /// Evento que se genera al dar click en el botón regresar
        /// </summary>
        /// <param name="sender">Objeto que genera el evento</param>
        /// <param name="e">Clase base que proporciona datos de eventos para la ruta enrutada</param>
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedMember.Local
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            OnGoBack();
        }

        /// <summary>
        /// Evento que se genera al dar click en el botón siguiente
        /// </summary>
        /// <param name="sender">Objeto que genera el evento</param>
        /// <param name="e">Clase base que proporciona datos de eventos para la ruta enrutada</param>
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedMember.Local
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {

            //Verificar si tiene acceso a realizar esa prueba
            EioErrorType err;

            if (_selectedTest != null)
            {
                // Only the stored user test is checked when it is set; Test is checked only when
                // no user test is held. The error code filled in by VerifyTest is what the dialog
                // shows.
                if (!MsOfficeHelper.Instance.VerifyTest(_selectedTest.TestRunType, _selectedTest.StrProducts, _selectedTest.Version, _selectedTest.Folder, out err, RootWnd.SelectedData.LanguageValue.Prefix))
                {
                    DialogFactory.CreateErrorDialog(err, "0000", true).ShowDialog();
                    return;
                }
            }
            else if (null != Test &&
                     !MsOfficeHelper.Instance.VerifyTest(Test.TestRunType, Test.StrProducts, Test.Version, Test.Folder, out err, RootWnd.SelectedData.LanguageValue.Prefix))
            {
                DialogFactory.CreateErrorDialog(err, "0000", true).ShowDialog();
                return;
            }

            // Reached only when the check passed or no test was available to check.
            OnGoNext();
        }

        /// <summary>
        /// Evento que se genera cuando se carga la página
        /// </summary>
        /// <param name="sender">Objeto que genera el evento</param>
        /// <param name="e">Clase base que proporciona datos de eventos para la ruta enrutada</param>
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedMember.Local
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            RootWnd.LogoImg.Visibility = Visibility.Hidden;
            RootWnd.TitleText.Visibility = Visibility.Visible;
            RootWnd.TitleText.Text = _strTitle;

            // Fields are filled only for a new test. Otherwise the labels stay empty, apart from
            // their captions.
            if (IsNewTest)
            {
                GetDataTest();
            }

            //Si la página pregunta es llamada desde el login entonces ejecutar solo esta página.
            if (_stopHere)
            {
                // With the flag set, the page runs the Next path itself as soon as it loads, so
                // the office check still runs and a failure leaves the page showing its error
                // dialog instead of navigating. The null event args are fine because btnNext_Click
                // never reads them.
                btnNext_Click(this, null);
            }
        }

        #endregion // Eventos

        #region Métodos

        /// <summary>
        /// Rellena los label con información del test
        /// </summary>
        /// <param name="test">Objeto con la información de Obvivan para el test</param>
        private void DisplayTestData(UserTest test)
        {
            //Almacena test
            RootWnd.UserTest = test;
            // Holding a user test clears Test, so the window never keeps both at once.
            RootWnd.Test = null;

            TestText.Content = test.Name;
            ProductText.Content = test.StrProducts;
            CategoryText.Content = test.Category;
            TypeText.Content = test.Type.Name;
            ModeText.Content = test.Mode;
            ScoreText.Content = test.StrMinScore;
            TimeText.Content = test.RemainingTime.ToString();
        }

        private void DisplayTestData(Test test)
        {
            //Almacena test
            RootWnd.UserTest = null;
            // Showing a plain Test clears the stored user test and marks the run as new, which is
            // the opposite of the UserTest overload.
            RootWnd.IsNewTest = true;
            TestText.Content = test.Name;
            ProductText.Content = test.StrProducts;
            CategoryText.Content = test.Category;
            TypeText.Content = test.Type.Name;
            ModeText.Content = test.Mode;
            ScoreText.Content = test.StrMinScore;
            TimeText.Content = test.RemainingTime.ToString();
        }

        /// <summary>
        /// Obtiene los datos del test
        /// </summary>
        private void GetDataTest()
        {
            try
            {
                if (null != Test)
                {
                    //Mostrar en pantalla
                    DisplayTestData(Test);
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception. The message carries the
                // CE:0003 code and the localized client error text.
                throw new Exception(string.Format("{0} - {1}: '{2}'", "CE:0003", _strClientError, 
                    "GetDataSavedTest-Service"), ex);
            }
        }

        /// <summary>
        /// Acciones al regresar a página CodeEditor
        /// </summary>
        private void OnGoBack ()
        {
            // Going back builds a new editor window in editing mode, carrying the selected data,
            // the signed-in user and the communication object. The current window is then closed.
            var editor = new CodeEditor(VtServiceRepository, true, ETestRunType.EditingTest)
                {
                    SelectedData = RootWnd.SelectedData,
                    UserSigned = RootWnd.UserSigned,
                    CommObject = RootWnd.CommObject
                };
            editor.Show();
            RootWnd.Close();
        }

        /// <summary>
        /// Acciones al ir adelante a página TestInstructions
        /// </summary>
        private void OnGoNext()
        {
            // The stop flag is passed on so the instructions page follows the same single-page
            // behaviour.
            var instruction = new TestInstructions(_stopHere);
            RootWnd.RootFrame.Navigate(instruction);
        }
        #endregion // Métodos
    }
}
