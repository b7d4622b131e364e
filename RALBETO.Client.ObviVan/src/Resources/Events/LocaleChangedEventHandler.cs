using RALBETO.Client.Common;

namespace RALBETO.Client.ObviVan.Resources.Events {
    public delegate void LocaleChangedEventHander(object sender, LocaleChangedEventArgs e);
}
