/*
 * Keeps the seventeen prerequisite check items that a system-check view binds to, with one field
 * and one notifying property per item. Items come from the caller through the seventeen-argument
 * constructor, which only stores them. Otherwise the parameterless constructor prepares localized
 * resources first and then builds each item from three resource key names. After construction, an
 * item is replaced through its property setter. The setter drops a value equal to the current one,
 * and otherwise stores it and calls RaisePropertyChanged with the property's own name. Neither
 * constructor raises PropertyChanged.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Repository;
using RALBETO.Client.ObviVan.Annotations;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.ObviVan.Resources;

namespace RALBETO.Client.ObviVan.Presentation.ViewModels
{
    /// <summary>
    /// Holds one SysChkItem per prerequisite: internet, Flash, .NET, and seven Office parts each
    /// for 2013 and 2010. Every setter raises PropertyChanged so bound views refresh when an item
    /// is swapped.
    /// </summary>
    public class SystemCheckViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Field order differs from constructor order, but assignments are by name, so the order of
        /// these declarations has no effect.
        /// </summary>
        SysChkItem _flashPlayerCheck;
        /// <summary>
        /// This field, like the rest here, is written only by the two constructors and by its
        /// property setter. Code that assigns a field directly skips the change notification, so
        /// bound views would keep showing the old item.
        /// </summary>
        SysChkItem _internetConnectionCheck;
        SysChkItem _netFxVersion;
        SysChkItem _officeAccess10;
        SysChkItem _officeAccess13;
        SysChkItem _officeAccessDao10;
        SysChkItem _officeAccessDao13;
        SysChkItem _officeCore10;
        SysChkItem _officeCore13;
        SysChkItem _officeExcel10;
        SysChkItem _officeExcel13;
        SysChkItem _officeOutlook10;
        SysChkItem _officeOutlook13;
        SysChkItem _officePowerPoint10;
        SysChkItem _officePowerPoint13;
        SysChkItem _officeWord10;
        SysChkItem _officeWord13;
        /// <summary>
        /// Raised only by the seventeen setters. A handler attached after construction sees later
        /// replacements, never the initial items set by either constructor.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// All parameters share one type, so the compiler cannot catch swapped arguments. Callers
        /// must follow this order: internet, Flash, .NET, then the 2013 parts (core, Word, Excel,
        /// PowerPoint, Outlook, Access, Access DAO), then the 2010 parts in the same order.
        /// </summary>
        public SystemCheckViewModel(
            SysChkItem internetConnectionCheck,
            SysChkItem flashPlayerCheck,
            SysChkItem netFxVersion,
            SysChkItem officeCore13,
            SysChkItem officeWord13,
            SysChkItem officeExcel13,
            SysChkItem officePowerPoint13,
            SysChkItem officeOutlook13,
            SysChkItem officeAccess13,
            SysChkItem officeAccessDao13,
            SysChkItem officeCore10,
            SysChkItem officeWord10,
            SysChkItem officeExcel10,
            SysChkItem officePowerPoint10,
            SysChkItem officeOutlook10,
            SysChkItem officeAccess10,
            SysChkItem officeAccessDao10)
        {
            // Arguments are stored as given, with no null check and no call to
            // ResourceManagerService. Any localization the items rely on must already be set up by
            // the caller. A null argument leaves that property null until a setter replaces it.
            _internetConnectionCheck = internetConnectionCheck;
            _flashPlayerCheck = flashPlayerCheck;
            _netFxVersion = netFxVersion;
            _officeCore13 = officeCore13;
            _officeWord13 = officeWord13;
            _officeExcel13 = officeExcel13;
            _officePowerPoint13 = officePowerPoint13;
            _officeOutlook13 = officeOutlook13;
            _officeAccess13 = officeAccess13;
            _officeAccessDao13 = officeAccessDao13;
            _officeCore10 = officeCore10;
            _officeWord10 = officeWord10;
            _officeExcel10 = officeExcel10;
            _officePowerPoint10 = officePowerPoint10;
            _officeOutlook10 = officeOutlook10;
            _officeAccess10 = officeAccess10;
            _officeAccessDao10 = officeAccessDao10;
        }

        /// <summary>
        /// Registers the global resource manager and applies the culture from the client settings
        /// before building the items, so every construction reapplies the locale.
        /// </summary>
        public SystemCheckViewModel()
        {
            // These are the same two calls that open both non-chaining MessageDialog constructors.
            // Here they run before any SysChkItem is created, so every item below is built after
            // the locale change.
            ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);

            // Choose Locale from the client settings.
            ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);

           
            #region Initalize
            // Each item is given three names, always in fail, pass, caution order and always
            // following the pattern SystemCheck_<part><Fail|Pass|Caution>Str. A new check should
            // keep both the order and the pattern.
            _internetConnectionCheck = new SysChkItem("SystemCheck_InternetConnFailStr", "SystemCheck_InternetConnPassStr", "SystemCheck_InternetConnCautionStr");
            _flashPlayerCheck = new SysChkItem("SystemCheck_FlashPlayerFailStr", "SystemCheck_FlashPlayerPassStr", "SystemCheck_FlashPlayerCautionStr");
            // The part inside a key need not match the property name: the internet item uses
            // InternetConn and this .NET item uses NetFx.
            _netFxVersion = new SysChkItem("SystemCheck_NetFxFailStr", "SystemCheck_NetFxPassStr", "SystemCheck_NetFxCautionStr");
            // The 2013 block runs core, Word, Excel, PowerPoint, Outlook, Access, Access DAO, and
            // the 2010 block repeats that order, matching the other constructor's parameters.
            // Office keys begin with a lowercase office, unlike the three keys above, and a new
            // Office check should be spelled the same way.
            _officeCore13 = new SysChkItem("SystemCheck_officeCore13FailStr", "SystemCheck_officeCore13PassStr", "SystemCheck_officeCore13CautionStr");
            _officeWord13 = new SysChkItem("SystemCheck_officeWord13FailStr", "SystemCheck_officeWord13PassStr", "SystemCheck_officeWord13CautionStr");
            _officeExcel13 = new SysChkItem("SystemCheck_officeExcel13FailStr", "SystemCheck_officeExcel13PassStr", "SystemCheck_officeExcel13CautionStr");
            _officePowerPoint13 = new SysChkItem("SystemCheck_officePowerPoint13FailStr", "SystemCheck_officePowerPoint13PassStr", "SystemCheck_officePowerPoint13CautionStr");
            _officeOutlook13 = new SysChkItem("SystemCheck_officeOutlook13FailStr", "SystemCheck_officeOutlook13PassStr", "SystemCheck_officeOutlook13CautionStr");
            _officeAccess13 = new SysChkItem("SystemCheck_officeAccess13FailStr", "SystemCheck_officeAccess13PassStr", "SystemCheck_officeAccess13CautionStr");
            _officeAccessDao13 = new SysChkItem("SystemCheck_officeAccessDao13FailStr", "SystemCheck_officeAccessDao13PassStr", "SystemCheck_officeAccessDao13CautionStr");
            _officeCore10 = new SysChkItem("SystemCheck_officeCore10FailStr", "SystemCheck_officeCore10PassStr", "SystemCheck_officeCore10CautionStr");
            _officeWord10 = new SysChkItem("SystemCheck_officeWord10FailStr", "SystemCheck_officeWord10PassStr", "SystemCheck_officeWord10CautionStr");
            _officeExcel10 = new SysChkItem("SystemCheck_officeExcel10FailStr", "SystemCheck_officeExcel10PassStr", "SystemCheck_officeExcel10CautionStr");
            _officePowerPoint10 = new SysChkItem("SystemCheck_officePowerPoint10FailStr", "SystemCheck_officePowerPoint10PassStr", "SystemCheck_officePowerPoint10CautionStr");
            _officeOutlook10 = new SysChkItem("SystemCheck_officeOutlook10FailStr", "SystemCheck_officeOutlook10PassStr", "SystemCheck_officeOutlook10CautionStr");
            _officeAccess10 = new SysChkItem("SystemCheck_officeAccess10FailStr", "SystemCheck_officeAccess10PassStr", "SystemCheck_officeAccess10CautionStr");
            // This is the last of the seventeen items. A new check needs a field, a line in this
            // block, a constructor parameter in the right place and a notifying property.
            _officeAccessDao10 = new SysChkItem("SystemCheck_officeAccessDao10FailStr", "SystemCheck_officeAccessDao10PassStr", "SystemCheck_officeAccessDao10CautionStr");
           
            #endregion
        }

        /// <summary>
        /// Every property below follows one pattern. The getter returns the field, and the setter
        /// returns early on an equal value; otherwise it stores the value and raises
        /// PropertyChanged named after the property.
        /// </summary>
        public SysChkItem FlashPlayerCheck
        {
            get { return _flashPlayerCheck; }
            set
            {
                // Compares references only, so assigning a different item that SysChkItem
                // considers equal still replaces the field and raises the event.
                if (value == _flashPlayerCheck) return;
                _flashPlayerCheck = value;
                // For example, assigning a new item to FlashPlayerCheck stores it and raises
                // PropertyChanged with the name FlashPlayerCheck. Assigning the current item again
                // returns before reaching this line.
                RaisePropertyChanged();
            }
        }

        public SysChkItem InternetConnectionCheck
        {
            get { return _internetConnectionCheck; }
            set
            {
                if (value == _internetConnectionCheck) return;
                _internetConnectionCheck = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem NetFxVersion
        {
            get { return _netFxVersion; }
            set
            {
                if (value == _netFxVersion) return;
                _netFxVersion = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeAccess10
        {
            get { return _officeAccess10; }
            set
            {
                // Unlike the three properties above, this uses object.Equals. Two nulls count as
                // equal, and otherwise SysChkItem's own Equals decides, so an item that compares
                // equal is ignored and raises no event. The same holds for every Office property
                // below.
                if (Equals(value, _officeAccess10)) return;
                // For example, setting OfficeAccess10 to null while it holds an item makes
                // Equals(null, item) false. The field then becomes null, and views bound to
                // OfficeAccess10 receive the event.
                _officeAccess10 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeAccess13
        {
            get { return _officeAccess13; }
            set
            {
                if (Equals(value, _officeAccess13)) return;
                _officeAccess13 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeAccessDao10
        {
            get { return _officeAccessDao10; }
            set
            {
                if (Equals(value, _officeAccessDao10)) return;
                _officeAccessDao10 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeAccessDao13
        {
            get { return _officeAccessDao13; }
            set
            {
                if (Equals(value, _officeAccessDao13)) return;
                _officeAccessDao13 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeCore10
        {
            get { return _officeCore10; }
            set
            {
                // The static object.Equals returns true at once when both arguments are the same
                // reference, so reassigning the current OfficeCore10 item does nothing.
                // SysChkItem's own Equals is called only when both values are non-null and
                // different references.
                if (Equals(value, _officeCore10)) return;
                _officeCore10 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeCore13
        {
            get { return _officeCore13; }
            set
            {
                if (Equals(value, _officeCore13)) return;
                _officeCore13 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeExcel10
        {
            get { return _officeExcel10; }
            set
            {
                if (Equals(value, _officeExcel10)) return;
                _officeExcel10 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeExcel13
        {
            get { return _officeExcel13; }
            set
            {
                if (Equals(value, _officeExcel13)) return;
                _officeExcel13 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeOutlook10
        {
            get { return _officeOutlook10; }
            set
            {
                // The 2010 and 2013 items are separate fields, so replacing OfficeOutlook10 raises
                // an event only for that name and leaves OfficeOutlook13 and its bindings
                // untouched.
                if (Equals(value, _officeOutlook10)) return;
                _officeOutlook10 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeOutlook13
        {
            get { return _officeOutlook13; }
            set
            {
                if (Equals(value, _officeOutlook13)) return;
                _officeOutlook13 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficePowerPoint10
        {
            get { return _officePowerPoint10; }
            set
            {
                if (Equals(value, _officePowerPoint10)) return;
                _officePowerPoint10 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficePowerPoint13
        {
            get { return _officePowerPoint13; }
            set
            {
                if (Equals(value, _officePowerPoint13)) return;
                _officePowerPoint13 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeWord10
        {
            get { return _officeWord10; }
            set
            {
                if (Equals(value, _officeWord10)) return;
                _officeWord10 = value;
                RaisePropertyChanged();
            }
        }

        public SysChkItem OfficeWord13
        {
            get { return _officeWord13; }
            set
            {
                if (Equals(value, _officeWord13)) return;
                _officeWord13 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName makes the compiler pass the calling member's name. A call with no
        /// argument from the OfficeWord13 setter therefore sends OfficeWord13, and a caller that
        /// passes a name explicitly overrides it.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied first so that a subscriber removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            // With no subscribers the method just returns. A null propertyName conventionally
            // means all properties changed, but every caller here is a setter that passes its name
            // implicitly, so that case does not arise from this class.
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
