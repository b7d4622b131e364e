using System.Windows;
using System.Windows.Controls;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using System.Windows.Media;
using RALBETO.Client.ObviVan.Controls;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Interaction logic for NewTestItemControl.xaml
    /// </summary>
    public partial class NewTestItemControl : UserControl
    {
        /// <summary>
        /// Binding propery that holds a test item to be displayed and selected
        /// </summary>
        public static readonly DependencyProperty BoundTestProperty =
            DependencyProperty.Register("BoundTest", typeof(TestItem), typeof(NewTestItemControl),
                new FrameworkPropertyMetadata(OnBoundTestChanged));

        /// <summary>
        /// Test item bound to the control
        /// </summary>
        public TestItem BoundTest
        {
            // The getter and setter go through the dependency property so bindings, styles and the
            // change callback all see the same value.
            get => (TestItem)GetValue(BoundTestProperty);
            set => SetValue(BoundTestProperty, value);
        }
        /// <summary>
        /// Handler when the bound test has changed
        /// </summary>
        /// <param name="sender">This dependency object</param>
        /// <param name="args">This dependency object event args</param>
        public static void OnBoundTestChanged(DependencyObject sender,
                                              DependencyPropertyChangedEventArgs args)
        {
            (sender as NewTestItemControl).DataContext = args.NewValue;
        }

        /// <summary>
        /// NewTestItemControl Class constructor
        /// </summary>
        public NewTestItemControl()
        {
            // Named parts such as borderItem are only set after this call, so ProductBorder must
            // not be assigned before construction finishes.
            this.InitializeComponent();
        }

        BrushConverter bc;
        Brush brush;
        Brush originalBrush;

        /// <summary>
        /// product colors for dynamic changes
        /// </summary>
        [System.Flags]
        public enum EProductColor
        {
            /// <summary>
            /// The values are plain ordinals despite the Flags attribute: PowerPoint (3) equals
            /// Word | Excel and Access (5) equals Word | Outlook, so combining members yields
            /// another product rather than a set.
            /// </summary>
            None = 0x00,
            Word = 0x01,
            Excel = 0x02,
            PowerPoint = 0x03,
            Outlook = 0x04,
            Access = 0x05
        }

        EProductColor m_productBorder;
        /// <summary>
        /// declares the palette otf colors 
        /// </summary>
        public EProductColor ProductBorder
        {
            get
            {
                return m_productBorder;
            }
            set
            {
                // The field is stored before the brush is built, so the getter returns the new
                // value even though the border is only updated at the end of the setter.
                m_productBorder = value;

                bc = new BrushConverter();
                // Any value not listed, including None or a combined value such as 6, falls
                // through to the light gray default.
                switch (m_productBorder)
                {
                    case EProductColor.Word:
                        brush = (Brush)bc.ConvertFrom("#FF10A4F5");
                        break;
                    case EProductColor.Excel:
                        brush = (Brush)bc.ConvertFrom("#FF008000");
                        break;
                    case EProductColor.PowerPoint:
                        brush = (Brush)bc.ConvertFrom("#FFFF4500");
                        break;
                    case EProductColor.Outlook:
                        brush = (Brush)bc.ConvertFrom("#FFFFA500");
                        break;
                    case EProductColor.Access:
                        brush = (Brush)bc.ConvertFrom("#FFC71585");
                        break;
                    default:
                        brush = (Brush)bc.ConvertFrom("#FFD3D3D3");
                        break;
                }
                // Assigning while the pointer is over the item changes the border now, but leaving
                // restores the brush saved on enter and overwrites the new product color.
                borderItem.BorderBrush = brush;
            }
        }
       
        /// <summary>
        /// no highlightening color detected mouse enter event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The current brush is saved first so leaving can put it back; entering twice without
            // leaving would save the hover gray as the original.
            originalBrush = borderItem.BorderBrush;
            bc = new BrushConverter();
            borderItem.BorderBrush = (Brush)bc.ConvertFrom("#FFC3CACE");
        }

        /// <summary>
        /// Restores the original border color when the mouse leaves
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // If leave arrives without a prior enter, originalBrush is still null and the border
            // is cleared.
            borderItem.BorderBrush = originalBrush;
        }

        /// <summary>
        /// Event raised when the go button is clicked
        /// </summary>
        public event RoutedEventHandler BtnGoClick;

        /// <summary>
        /// Event raised when the go button is clicked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args</param>
        private void OnButtonGoClick(object sender, RoutedEventArgs e)
        {
            // The click is re-raised with this control as sender, so listeners receive the item
            // control rather than the inner button.
            if (BtnGoClick != null)
                BtnGoClick(this, new RoutedEventArgs());
        }
    }
}
