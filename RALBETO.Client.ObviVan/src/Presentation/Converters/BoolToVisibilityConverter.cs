/*
 * Two-way WPF converter between bool and the configurable TrueValue and FalseValue visibilities,
 * which default to Visible and Collapsed.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace RALBETO.Client.ObviVan.Presentation.Converters {
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BoolToVisibilityConverter : IValueConverter {
        public BoolToVisibilityConverter() {
            // set defaults
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }
        public Visibility TrueValue { get; set; }

        public Visibility FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return FalseValue;
            }

            // A boxed bool? with a value boxes as a plain bool, so this branch and the next both
            // catch true and false; null, non-bool and any other input give FalseValue.
            if ((value is bool?) && ((bool?)value).HasValue) {
                return ((bool?)value).Value ? TrueValue : FalseValue;
            }

            if (value is bool) {
                return (bool)value ? TrueValue : FalseValue;
            }

            return FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // True is tested first, so if both properties are equal, true wins; any other
            // visibility, e.g. Hidden with the defaults, converts back to null.
            if (object.Equals(value, TrueValue)) {
                return true;
            }
            if (object.Equals(value, FalseValue)) {
                return false;
            }
            return null;
        }
    }
}
