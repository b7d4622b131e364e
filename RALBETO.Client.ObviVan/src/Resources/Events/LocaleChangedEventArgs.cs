/*
 * Event data carrying the Locale given to the constructor as NewLocale, which stays publicly
 * settable afterwards.
 */
using RALBETO.Client.ObviVan.Resources.Base;
using System;

namespace RALBETO.Client.ObviVan.Resources.Events
{
    public class LocaleChangedEventArgs : EventArgs
    {
        public LocaleChangedEventArgs(Locale newLocale)
        {
            this.NewLocale = newLocale;
        }

        public Locale NewLocale { get; set; }
    }
}
