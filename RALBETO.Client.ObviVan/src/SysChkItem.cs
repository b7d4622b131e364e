/*
 * Models one system-check row for data binding, with the State setter driving the rest: it picks a
 * pass, fail or caution message from the GlobalRsrc resources, toggles the help link, then sets
 * PassFail. Every property setter skips equal values and otherwise raises PropertyChanged with its
 * own name, so one State change fans out into several notifications. The resource-key constructor
 * registers GlobalRsrc and applies the client culture before any lookup happens.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using RALBETO.Client.Common;
using RALBETO.Client.Common.Annotations;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.Resources;
using RALBETO.Client.ObviVan.Resources.Service;
using RALBETO.Client.Models.Enum;

public class SysChkItem : INotifyPropertyChanged
{
    private readonly string _cautionMsgResx;

    private readonly string _failMsgResx;

    private readonly string _passMsgResx;

    private string _currImage;

    private string _currMessage;

    private bool _passFail;
    private bool _showHelpLink;

    private ESysCheckItemState _state;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Assigns _state directly rather than through State, so UpdateCurrent does not run and
    /// CurrMessage stays null until State changes to another value; setting Unknown again is
    /// skipped by the equality check.
    /// </summary>
    public SysChkItem(string failMsgResx, string passMsgResx, string cautionMsgResx)
    {
        this._state = ESysCheckItemState.Unknown;

        ResourceManagerService.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
        ResourceManagerService.ChangeLocale(ClientSettings.Instance.Culture);

        this._failMsgResx = failMsgResx;
        this._passMsgResx = passMsgResx;
        this._cautionMsgResx = cautionMsgResx;

        this.CurrImage = "ObviVan;component/Images/SystemCheck/CheckCross.png";
        this.ShowHelpLink = true;
    }

    /// <summary>
    /// Stores every value as given without going through the setters, so no notifications are
    /// raised and the message is not derived from the state.
    /// </summary>
    public SysChkItem(
        ESysCheckItemState state, string currImage, string currMessage, bool showHelpLink, string failMsgResx, string passMsgResx, string cautionMsgResx, bool passFail)
    {
        this._state = state;
        this._currImage = currImage;
        this._currMessage = currMessage;
        this._showHelpLink = showHelpLink;
        this._failMsgResx = failMsgResx;
        this._passMsgResx = passMsgResx;
        this._cautionMsgResx = cautionMsgResx;
        this._passFail = passFail;
    }

    public string CurrImage
    {
        get
        {
            return this._currImage;
        }

        set
        {
            // Equal values return early so bound views are not notified of assignments that change
            // nothing.
            if (value == this._currImage)
            {
                return;
            }

            this._currImage = value;
            this.OnPropertyChanged();
        }
    }

    public string CurrMessage
    {
        get
        {
            return this._currMessage;
        }

        set
        {
            if (value == this._currMessage)
            {
                return;
            }

            this._currMessage = value;
            this.OnPropertyChanged();
        }
    }

    public bool PassFail
    {
        get
        {
            return this._passFail;
        }

        set
        {
            if (value == this._passFail)
            {
                return;
            }

            this._passFail = value;
            this.OnPropertyChanged();
        }
    }

    public bool ShowHelpLink
    {
        get
        {
            return this._showHelpLink;
        }

        set
        {
            if (value == this._showHelpLink)
            {
                return;
            }

            this._showHelpLink = value;
            this.OnPropertyChanged();
        }
    }

    public ESysCheckItemState State
    {
        get
        {
            return this._state;
        }

        // Example: going from Unknown to Good first sets CurrMessage to the pass text and hides
        // the help link, then raises State, then PassFail becomes true and raises its own event.
        set
        {
            if (value == this._state)
            {
                return;
            }

            // The field must be assigned before UpdateCurrent, which reads State; otherwise it
            // would pick the message for the previous state.
            this._state = value;

            this.UpdateCurrent();
            this.OnPropertyChanged();

            this.PassFail = this._state == ESysCheckItemState.Good;
        }
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        var handler = this.PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    private void UpdateCurrent()
    {
        if (this.State == ESysCheckItemState.Good)
        {
            this.CurrMessage = ResourceManagerService.GetResourceString("GlobalRsrc", this._passMsgResx);
            this.ShowHelpLink = false;
        }

        // Unknown shares the failure message and the visible help link with Failure.
        if (this.State == ESysCheckItemState.Unknown || this.State == ESysCheckItemState.Failure)
        {
            this.CurrMessage = ResourceManagerService.GetResourceString("GlobalRsrc", this._failMsgResx);
            this.ShowHelpLink = true;
        }

        if (this.State == ESysCheckItemState.Caution)
        {
            this.CurrMessage = ResourceManagerService.GetResourceString("GlobalRsrc", this._cautionMsgResx);
            this.ShowHelpLink = true;
        }
    }
}
