// Stand-in for MahApps.Metro: only the members this project calls; not the library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// Keeps the known accents and base themes and swaps their resource dictionaries in the merged
    /// dictionaries of the application or of one window.
    /// </summary>
    public static class ThemeManager
    {
        private static readonly List<Accent> AccentList = new List<Accent>();
        private static readonly List<AppTheme> AppThemeList = new List<AppTheme>();

        static ThemeManager()
        {
            const string baseAddress = "pack://application:,,,/MahApps.Metro;component/Styles/Accents/";

            AccentList.Add(new Accent("Blue", new Uri(baseAddress + "Blue.xaml")));
            AppThemeList.Add(new AppTheme("BaseLight", new Uri(baseAddress + "BaseLight.xaml")));
            AppThemeList.Add(new AppTheme("BaseDark", new Uri(baseAddress + "BaseDark.xaml")));
        }

        public static IEnumerable<Accent> Accents
        {
            get { return AccentList; }
        }

        public static IEnumerable<AppTheme> AppThemes
        {
            get { return AppThemeList; }
        }

        /// <summary>Registers an accent, unless one with that name is already known.</summary>
        public static void AddAccent(string name, Uri resourceAddress)
        {
            if (GetAccent(name) == null) AccentList.Add(new Accent(name, resourceAddress));
        }

        public static Accent GetAccent(string accentName)
        {
            return AccentList.FirstOrDefault(a => string.Equals(a.Name, accentName, StringComparison.OrdinalIgnoreCase));
        }

        public static AppTheme GetAppTheme(string appThemeName)
        {
            return AppThemeList.FirstOrDefault(t => string.Equals(t.Name, appThemeName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Applies the accent and theme to the whole application; a null one leaves that part as it is.</summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            ApplyStyle(app.Resources, newAccent, newTheme);
        }

        /// <summary>Applies the accent and theme to one window only; a null one leaves that part as it is.</summary>
        public static void ChangeAppStyle(Window window, Accent newAccent, AppTheme newTheme)
        {
            ApplyStyle(window.Resources, newAccent, newTheme);
        }

        /// <summary>The theme and accent merged into the application's resources; null when there is neither.</summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            return Detect(app.Resources);
        }

        /// <summary>The theme and accent in effect for the window: its own, else the application's.</summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Window window)
        {
            var own = Detect(window.Resources);
            var app = Application.Current == null ? null : Detect(Application.Current.Resources);
            if (own == null) return app;
            if (app == null) return own;
            return Tuple.Create(own.Item1 ?? app.Item1, own.Item2 ?? app.Item2);
        }

        private static void ApplyStyle(ResourceDictionary resources, Accent newAccent, AppTheme newTheme)
        {
            var merged = resources.MergedDictionaries;
            if (newTheme != null)
            {
                foreach (var old in merged.Where(d => AppThemeList.Any(t => t.Owns(d))).ToList()) merged.Remove(old);
                merged.Add(newTheme.Resources);
            }
            if (newAccent != null)
            {
                foreach (var old in merged.Where(d => AccentList.Any(a => a.Owns(d))).ToList()) merged.Remove(old);
                merged.Add(newAccent.Resources);
            }
        }

        private static Tuple<AppTheme, Accent> Detect(ResourceDictionary resources)
        {
            AppTheme theme = null;
            Accent accent = null;
            // Later merged dictionaries win, so the last match is the one in effect.
            foreach (var dictionary in resources.MergedDictionaries)
            {
                theme = AppThemeList.FirstOrDefault(t => t.Owns(dictionary)) ?? theme;
                accent = AccentList.FirstOrDefault(a => a.Owns(dictionary)) ?? accent;
            }
            return theme == null && accent == null ? null : Tuple.Create(theme, accent);
        }
    }
}
