/*
 * Two converters. The outer one turns a FlowDocument into its plain text. The nested one maps yes
 * or oui text to a bool, and maps a bool back to English yes or no.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Globalization;
using RALBETO.Client.Common;

namespace RALBETO.Client.ObviVan.Presentation.Converters {
    public class RichTbToStringConverter : IValueConverter {
        #region Methods

        public class YesNoToBooleanConverter : IValueConverter {
            #region Methods

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
                // Matching ignores case. Only "yes" and "oui" give true; "no", "non", any other
                // text and null give false.
                switch (value?.ToString().ToLower()) {
                    case "yes":
                    case "oui":
                        return true;
                    case "no":
                    case "non":
                        return false;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// A bool maps to English "yes" or "no", so a "oui" converted forward comes back as
            /// "yes"; any non-bool value gives "no".
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
                if (value is bool) {
                    return (bool)value ? "yes" : "no";
                }
                return "no";
            }

            #endregion Methods
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var document = value as FlowDocument;
            if (document == null) {
                
                return null;
            }
            // The range spans the whole document, so Text joins the text of every block; when
            // IsBlank reports it blank, an empty string is returned instead.
            var textRange = new TextRange(document.ContentStart, document.ContentEnd);
            return (!textRange.Text.IsBlank()) ? textRange.Text : "";
        }

        /// <summary>
        /// Text is not turned back into a document; null is always returned.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
        #endregion Methods
    }
}
