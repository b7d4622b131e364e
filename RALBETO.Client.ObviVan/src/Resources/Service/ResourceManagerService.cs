using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Threading;
using RALBETO.Client.ObviVan.Resources.Base;
using RALBETO.Client.ObviVan.Resources.Events;

namespace RALBETO.Client.ObviVan.Resources.Service
{
    /// <summary>
    /// Keeps the application's resource managers by name and the culture their strings are read
    /// in. Changing the locale also sets the UI culture, so the generated resource classes
    /// (GlobalRsrc) follow it.
    /// </summary>
    public static class ResourceManagerService
    {
        private static readonly Dictionary<string, ResourceManager> Managers = new Dictionary<string, ResourceManager>();

        public static event LocaleChangedEventHandler LocaleChanged;

        public static CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Registers (or replaces) a manager under a name. With refresh, LocaleChanged is raised
        /// so that listeners read their texts again through the new manager.
        /// </summary>
        public static void RegisterManager(string name, ResourceManager manager, bool refresh = true)
        {
            lock (Managers)
            {
                Managers[name] = manager;
            }

            if (refresh)
                OnLocaleChanged();
        }

        public static void ChangeLocale(CultureInfo culture)
        {
            if (culture == null)
                return;

            CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            OnLocaleChanged();
        }

        /// <summary>
        /// The string of a key in the current culture; null when the manager is not registered or
        /// has no such key.
        /// </summary>
        public static string GetResourceString(string managerName, string key)
        {
            ResourceManager manager;
            lock (Managers)
            {
                if (!Managers.TryGetValue(managerName, out manager))
                    return null;
            }

            return manager.GetString(key, CurrentCulture);
        }

        private static void OnLocaleChanged()
        {
            LocaleChanged?.Invoke(null, new LocaleChangedEventArgs(new Locale
            {
                Name = CurrentCulture.Name,
                RTL = CurrentCulture.TextInfo.IsRightToLeft
            }));
        }
    }
}
