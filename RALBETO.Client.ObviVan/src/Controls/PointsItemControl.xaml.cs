using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.Controls;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for PointsItemControl.xaml
    /// </summary>
    public partial class PointsItemControl : UserControl
    {
        #region <public attributes>

        /// <summary>
        /// Binding propery that holds a point to be displayed and selected
        /// </summary>
        public static readonly DependencyProperty BoundPointProperty =
            DependencyProperty.Register("BoundPoint", typeof(PointItem), typeof(PointsItemControl),
                new FrameworkPropertyMetadata(OnBoundPointChanged));

        /// <summary>
        /// Point item bound to the control
        /// </summary>
        public PointItem BoundPoint
        {
            // Setting BoundPoint replaces DataContext with the point item, so bindings inside
            // resolve against it.
            get => (PointItem)GetValue(BoundPointProperty);
            set => SetValue(BoundPointProperty, value);
        }

        /// <summary>
        /// Identifies colors regarding pass/fail
        /// </summary>
        public static readonly DependencyProperty PassFailProperty =
            DependencyProperty.Register("PassFail", typeof(bool), typeof(PointsItemControl), new PropertyMetadata(false));
        /// <summary>
        /// Identifies colors regarding pass/fail
        /// </summary>
        public bool PassFail
        {
            // Defaults to false; only stored here, with no change callback to recolor the control.
            get => (bool)GetValue(PassFailProperty);
            set => SetValue(PassFailProperty, value);
        }

        /// <summary>
        /// PointsItemControl Class constructor
        /// </summary>
        public PointsItemControl()
        {
            InitializeComponent();
        }

        #endregion

        #region <static methods>

        /// <summary>
        /// handles the set of the font color based in the thematic of da app
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PointsItemControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The theme is read once per Loaded, so a theme change while the control stays loaded
            // is not applied until it loads again; Loaded can fire again after re-parenting.
            QuestionNameText.Foreground = ClientSettings.Instance.IsDarkTheme ? 
                                                   new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Handler when the bound point has changed
        /// </summary>
        /// <param name="sender">This dependency object</param>
        /// <param name="args">This dependency object event args</param>
        public static void OnBoundPointChanged(DependencyObject sender,
                                              DependencyPropertyChangedEventArgs args)
        {
            (sender as PointsItemControl).DataContext = args.NewValue;
            
        }

        #endregion
    }
}
