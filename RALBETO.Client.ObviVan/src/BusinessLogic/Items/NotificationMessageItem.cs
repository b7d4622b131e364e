namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// A notice banner text; type is an ENotificationMessage value (3 is Notice), which the banner
    /// does not show.
    /// </summary>
    public class NotificationMessageItem
    {
        public NotificationMessageItem(string message, int type)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
