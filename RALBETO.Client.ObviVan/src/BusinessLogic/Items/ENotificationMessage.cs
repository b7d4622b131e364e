/*
 * Short-backed notification severities; None is 0, so it is the default value of an unset field.
 */
using System.Security;
using RALBETO.Client.ObviVan.BusinessLogic.Core;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items {
    public enum ENotificationMessage : short {
        Error = 1,
        Warning = 2,
        Notice = 3,
        Success = 4,
        None = 0
    }
}
