/*
 * Converter base whose markup extension returns the instance itself, so a derived converter can be
 * written inline in XAML.
 */
using System;
using System.Windows.Markup;

namespace RALBETO.Client.ObviVan.Presentation.Converters {
    public abstract class BaseConverter : MarkupExtension {
        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;
        }
    }
}
