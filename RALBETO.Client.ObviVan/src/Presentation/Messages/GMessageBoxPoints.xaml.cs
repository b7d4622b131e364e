/*
 * A draggable dialog whose title shows the string held in BoundCode. The constructor registers the
 * GlobalRsrc resource manager and switches the locale to the client's culture before
 * InitializeComponent, so resources that the XAML looks up resolve in that culture. Setting
 * BoundCode also makes the value the window's DataContext. The OK button ends the dialog with
 * DialogResult true, and the close label ends it with false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;

namespace RALBETO.Client.ObviVan.Presentation.Messages
{
    public partial class GMessageBoxPoints
    {

        public string ExceptionMessage { get; set; }

        public GMessageBoxPoints()
        {
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);

            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);

            InitializeComponent();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void grdMsgTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This runs from the left-button-down handler, so the button is still pressed when
            // DragMove starts the drag.
            DragMove();
        }

        private void lblClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void GMessageBoxDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The height is fixed before UpdateLayout so the layout pass runs at this size.
            Height = 146;

            UpdateLayout();

            // When BoundCode is null, the concatenation leaves the title as the bare prefix.
            LblTitle.Content = @"ObviVan RALBETO - Question " + Convert.ToString(BoundCode);
        }

        public string BoundCode
        {
            get
            {
                return (string)GetValue(BoundCodeProperty);
            }
            set
            {
                SetValue(BoundCodeProperty, value);
            }
        }      

        public static readonly DependencyProperty BoundCodeProperty =
            DependencyProperty.Register("BoundCode", typeof(string), typeof(GMessageBoxPoints),
                new FrameworkPropertyMetadata(OnBoundCodeChanged));

        public static void OnBoundCodeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GMessageBoxPoints box = sender as GMessageBoxPoints;

            // Any sender that is not this dialog type is ignored.
            if (box != null) box.DataContext = args.NewValue;
        }
    }
}
