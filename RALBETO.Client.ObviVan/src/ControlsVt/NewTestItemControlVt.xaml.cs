/*
 * Presents one TestItem as a tile whose border colour reflects a product kind. Assigning BoundTest
 * makes the item the DataContext for the XAML bindings. Setting ProductBorder maps the enum value
 * to a fixed colour and applies it to the border at once. Mouse enter saves the current border
 * brush before drawing a light highlight, and mouse leave puts the saved brush back, so the
 * product colour survives hovering. The go button raises BtnGoClick with the control as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using RALBETO.Client.ObviVan.BusinessLogic.Items;

namespace RALBETO.Client.ObviVan.ControlsVt
{
	/// <summary>
	/// Interaction logic for NewTestItemControl.xaml
	/// </summary>
	public partial class NewTestItemControlVt : UserControl
	{
		#region Constructor
		public NewTestItemControlVt()
		{
			InitializeComponent();
		}
        #endregion

        #region Bound properties and methods
        public TestItem BoundTest
        {
            get { return (TestItem)GetValue(BoundTestProperty); }
            set { SetValue(BoundTestProperty, value); }
        }

        public static readonly DependencyProperty BoundTestProperty =
            DependencyProperty.Register("BoundTest",
                                        typeof(TestItem),
                                        typeof(NewTestItemControlVt),
                                        new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBoundTestChanged)));

        public static void OnBoundTestChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as NewTestItemControlVt).DataContext = args.NewValue;
        }

        /// <summary>
        /// The ProductBorder switch compares whole values, so each member picks exactly one colour
        /// and any value outside 1 to 5 falls through to grey.
        /// </summary>
        [Flags]  // production use is consistent against this internal enuemrator
        public enum EProductColor
        {
            None           = 0,
            Word           = 1,
            Excel          = 2,
            PowerPoint     = 3,
            Outlook        = 4,
            Access         = 5
        }
        #endregion

        #region Correct Border color
        BrushConverter bc;
        Brush brush;
        /// <summary>
        /// Backing field for ProductBorder, None until something assigns it.
        /// </summary>
        EProductColor m_productBorder;
        /// <summary>
        /// Brush captured on mouse enter and written back on mouse leave.
        /// </summary>
        Brush originalBrush;
        /// <summary>
        /// The setter writes straight to borderItem, so it relies on InitializeComponent having
        /// run, as the constructor does. For example, assigning Excel stores 2, takes the Excel
        /// case and paints the border #FF008000.
        /// </summary>
        public EProductColor ProductBorder
        {
            get { return m_productBorder; }
            set
            {
                m_productBorder = value;

                bc = new BrushConverter();
                
                // production use is consistent against this internal switch
                switch (m_productBorder)
                {
                    case EProductColor.Word:
                        brush = (Brush)bc.ConvertFrom("#FF10A4F5");  // blue color
                        break;
                    case EProductColor.Excel:
                        brush = (Brush)bc.ConvertFrom("#FF008000");  // green color
                        break;
                    case EProductColor.PowerPoint:
                        brush = (Brush)bc.ConvertFrom("#FFFF4500");  // red color
                        break;
                    case EProductColor.Outlook: 
                        brush = (Brush)bc.ConvertFrom("#FFFFA500");  // amber color
                        break;
                    case EProductColor.Access:
                        brush = (Brush)bc.ConvertFrom("#FFC71585");  // violet color (MediumVioletRed)
                        break;
                    // None and every value without its own case land here.
                    default:
                        brush = (Brush)bc.ConvertFrom("#FFD3D3D3");  // grey color
                        break;
                }
                // The brush shown here is what a later mouse enter saves and the matching mouse
                // leave restores.
                borderItem.BorderBrush = brush;
            }
        }
        #endregion

        #region MouseEnter and MouseLeave
        private void gridItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Keep the border colour consistent to the product
            originalBrush = borderItem.BorderBrush;  
            
            // And then highlight it slightly
            bc = new BrushConverter();
            borderItem.BorderBrush = (Brush)bc.ConvertFrom("#FFC3CACE");
        }

        private void gridItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restore the border colour on mouse leave
            borderItem.BorderBrush = originalBrush; 
        }
        #endregion

        #region Buttton click event
        /// <summary>
        /// Raised with the control as sender and empty arguments, so a parent learns which tile was
        /// chosen from the sender.
        /// </summary>
        public event RoutedEventHandler BtnGoClick = null;
        private void OnButtonGoClick(object sender, RoutedEventArgs e)
        {
            if (BtnGoClick != null)
            {
                BtnGoClick(this, new RoutedEventArgs());
            }
        }
        #endregion
    }
}
