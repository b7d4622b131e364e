/*
 * Builds error and message dialogs for the presentation layer from plain text, exceptions, flow
 * documents or string builders. Most overloads hand their arguments straight to the dialog
 * constructors. The error-type overload first registers the global resource manager and switches
 * it to the client culture. It then looks up a localized message and delegates to the plain-text
 * overload. All error overloads default the label to "0000" and leave showing the exception
 * enabled.
 */
using System;
using System.Text;
using System.Windows.Documents;
using RALBETO.Client.Models.Enum;
using Errmsg = RALBETO.Client.ObviVan.Presentation.Messages.ErrorDialog;
using Infomsg = RALBETO.Client.ObviVan.Presentation.Messages.MessageDialog;
using GlobalRsrc = RALBETO.Client.ObviVan.Resources.GlobalRsrc;
using ResMgr = RALBETO.Client.ObviVan.Resources.Service.ResourceManagerService;

namespace RALBETO.Client.ObviVan.BusinessLogic.Factory
{
    public static class DialogFactory
    {
        public static Errmsg CreateErrorDialog(string messagetext, string exLabel = "0000", bool enableShowException = true)
        {
            return new Errmsg(messagetext, exLabel, enableShowException);
        }

        public static Errmsg CreateErrorDialog(string messagetext, Exception exception, string exLabel = "0000", bool enableShowException = true)
        {
            return new Errmsg(messagetext, exception, exLabel, enableShowException);
        }

        public static Errmsg CreateErrorDialog(string messagetext, FlowDocument document, string exLabel = "0000", bool enableShowException = true)
        {
            return new Errmsg(messagetext, document, exLabel, enableShowException);
        }

        public static Errmsg CreateErrorDialog(string messagetext, StringBuilder exceptionString, string exLabel = "0000", bool enableShowException = true)
        {
            return new Errmsg(messagetext, exceptionString, exLabel, enableShowException);
        }

        public static Errmsg CreateErrorDialog(EioErrorType errortype, string exLabel = "0000", bool enableShowException = true)
        {
            // NONE is rejected with an ArgumentException before any resource registration or
            // locale change takes place.
            if (errortype == EioErrorType.NONE) { throw new ArgumentException("The ErrorDialog dialog is not meant to notify user's for the case that errortype parameter's argument value is equal to EIOErrorType.NONE."); }

            // Registration and the locale switch run on every call, so each lookup below uses
            // whatever Culture the client settings hold at that moment.
            ResMgr.RegisterManager("GlobalRsrc", GlobalRsrc.ResourceManager, false);
            ResMgr.ChangeLocale(Common.Global.ClientSettings.Instance.Culture);

            switch (errortype)
            {
                case EioErrorType.PIA:
                    return CreateErrorDialog(ResMgr.GetResourceString("GlobalRsrc", "txtErrorPIA"), exLabel, enableShowException);

                case EioErrorType.FOLDER:
                    return CreateErrorDialog(ResMgr.GetResourceString("GlobalRsrc", "txtErrorFolder"), exLabel, enableShowException);

                // Any error type other than PIA and FOLDER gets a fixed English text instead of a
                // resource lookup.
                default:
                    return CreateErrorDialog("The parameter argument value returned String.IsNullOrEmpty( value ) true.", exLabel, enableShowException);
            }
        }

        // Message Dialog
        public static Infomsg CreateMessageDialog(string message)
        {
            return new Infomsg(message);
        }

        public static Infomsg CreateMessageDialog(StringBuilder message)
        {
            // ToString is called directly, so a null builder throws a NullReferenceException here.
            return new Infomsg(message.ToString());
        }

        public static Infomsg CreateMessageDialogOk(string message)
        {
            // Unlike CreateMessageDialog, this overload passes true as the dialog's second
            // argument.
            return new Infomsg(message, true);
        }
    }
}
