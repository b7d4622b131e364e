/*
 * Declares the handler type for locale changes; ResourceManagerService raises them with a null
 * sender.
 */
using RALBETO.Client.Common;

namespace RALBETO.Client.ObviVan.Resources.Events {
    public delegate void LocaleChangedEventHandler(object sender, LocaleChangedEventArgs e);
}
