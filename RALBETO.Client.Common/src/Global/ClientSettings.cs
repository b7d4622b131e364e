/*
 * Holds client-wide settings in one lazily created instance: theme and accent names, language,
 * right-to-left flag, supported cultures, validation-tool mode and a client identifier. Only the
 * theme, accent and dark-theme properties raise PropertyChanged. The Set methods change state
 * silently, so bound views do not refresh on their own. The identifier combines the assembly
 * version, a build date read once from app settings, and the language. SupportedCultures starts
 * from the default culture at construction, and a later SetLanguage does not update it.
 */
using RALBETO.Client.Common.Annotations;
using RALBETO.Client.Common.WpfAppBar.Interop;
using RALBETO.Client.Models.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RALBETO.Client.Common.Global
{
    public class ClientSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Value FlowDirection returns when right-to-left is off.
        /// </summary>
        private const int FLOW_DIRECTION = 0;

        /// <summary>
        /// The private constructor leaves Instance as the only way to get an object, and Lazy
        /// builds it on first access.
        /// </summary>
        private static readonly Lazy<ClientSettings> Singleton = new Lazy<ClientSettings>(() => new ClientSettings());
        public event PropertyChangedEventHandler PropertyChanged;

        private string _currentAccentColorName = "Blue";
        public string CurrentAccentColorName
        {
            get { return _currentAccentColorName; }
            set
            {
                // Assigning the same value returns early, so no notification is raised.
                if (value == _currentAccentColorName)
                {
                    return;
                }
                _currentAccentColorName = value;
                RaisePropertyChanged();
            }
        }

        private string _currentAppThemeName = "BaseLight";
        public string CurrentAppThemeName
        {
            get { return _currentAppThemeName; }
            set
            {
                if (value == _currentAppThemeName)
                {
                    return;
                }
                _currentAppThemeName = value;
                // For example, "BaseDark" lowercases to "basedark", which contains "dark", so
                // IsDarkTheme becomes true, while "BaseLight" gives false.
                IsDarkTheme = _currentAppThemeName.ToLower().Contains("dark");
                RaisePropertyChanged();
            }
        }

        public bool AllowCultureChange
        {
            get
            {
                bool allowCultureChange = false;
                // A missing key or unparsable text makes TryParse output false, so culture change
                // is off unless the setting parses as true.
                bool.TryParse(ConfigurationManager.AppSettings.Get("AllowCultureChange"), out allowCultureChange);
                return allowCultureChange;
            }
        }

        private readonly string _buildDeployDate;

        private string _language = "en-US";
        public string ClientId
        {
            get
            {
                return string.Format(IsValidationTool ? "GMXVT4*MIRROR*{0}*{1}*{2}" : "GMX4*LIVE*{0}*{1}*{2}", Version.Replace(".", ""), _buildDeployDate, _language);
            }
        }
        public CultureInfo Culture
        {
            // A new CultureInfo is built on each read, and a language name .NET does not recognize
            // throws here.
            get { return new CultureInfo(Language);}
        }
        public string CurrentLanguagePrefix
        {
            get
            {
                // In validation-tool mode, a LanguageItem stored by
                // SetTemporarySelectedLanguageItem overrides the language. Outside that mode,
                // Application.Current is never touched.
                if (IsValidationTool && Application.Current.Properties["SelectedLanguageItem"] != null)
                {
                    LanguageItem languageItem = Application.Current.Properties["SelectedLanguageItem"] as LanguageItem;
                    if (languageItem != null) return languageItem.Prefix;
                }

                return _language;
            }
        }
        public int FlowDirection
        {
            // 1 and 0 match the RightToLeft and LeftToRight values of WPF's FlowDirection enum.
            get { return _isRtl ? 1 : FLOW_DIRECTION; }
        }
        public string IpAddressFromService { get; set; }
        public bool IsAdaActive { get; set; }
        public bool IsAdaEnabled { get; set; }
        private bool _isDarkTheme;
        public bool IsDarkTheme
        {
            get { return _isDarkTheme; }
            set
            {
                if (value == _isDarkTheme)
                {
                    return;
                }
                _isDarkTheme = value;
                RaisePropertyChanged();
            }
        }

        private bool _isOfflineCapable;
        public bool IsOfflineCapable
        {
            get { return _isOfflineCapable; }
            // Unlike the theme properties, this setter raises no change notification.
            set { _isOfflineCapable = value; }
        }

        private bool _isRtl;

        public bool IsRtl()
        {
            return _isRtl;
        }

        public bool IsValidationTool { get; private set; }

        public string Language
        {
            get { return _language; }
        }

        private ABEdge _lastDockPosition = ABEdge.Bottom;
        public ABEdge LastDockPosition
        {
            get { return _lastDockPosition; }
            set { _lastDockPosition = value; }
        }

        public List<CultureInfo> SupportedCultures { get; private set; }
        public string ShortVersion
        {
            get
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                return string.Format("{0}.{1}.{2}", assembly.GetName().Version.Major,
                    assembly.GetName().Version.Minor, assembly.GetName().Version.Build);
            }
        }

        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        private LanguageItem _temporarySelectedLanguageItem;

        private ClientSettings()
        {
            // Language is still the default "en-US" here, because SetLanguage cannot have run
            // before the instance exists.
            SupportedCultures = new List<CultureInfo> { Culture };
            _buildDeployDate = ConfigurationManager.AppSettings.Get("BuildDeployDate");

            if (_buildDeployDate.IsBlank())
            {
                // Falls back to today's date as MMddyyyy, fixed for the lifetime of the instance,
                // so ClientId stays stable within a run.
                _buildDeployDate = string.Format("{0:MMddyyyy}", DateTime.Now.Date);
            }
        }

        public void SetIsValidationTool(Boolean isValidationTool)
        {
            IsValidationTool = isValidationTool;
        }

        public void SetLanguage(string language)
        {
            // Changes ClientId, Culture and CurrentLanguagePrefix on their next read, without
            // notifying listeners.
            _language = language;
        }
        public void SetRtl(bool isrtl)
        {
            _isRtl = isrtl;
        }
        public void SetSupportedCultures(List<CultureInfo> cultureList)
        {
            // Stores the caller's list itself, so later changes the caller makes to it show
            // through SupportedCultures.
            SupportedCultures = cultureList;
        }
        public void SetTemporarySelectedLanguageItem(LanguageItem languageValue)
        {
            _temporarySelectedLanguageItem = languageValue;
            // CurrentLanguagePrefix reads this application property, so the prefix only changes in
            // validation-tool mode.
            Application.Current.Properties["SelectedLanguageItem"] = languageValue;
        }
        public static ClientSettings Instance
        {
            get { return Singleton.Value; }
        }

        [NotifyPropertyChangedInvocator]
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
