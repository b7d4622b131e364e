namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// A notice banner text; Type holds an ENotificationMessage value (3 is Notice).
    /// </summary>
    public class NotificationMessageItem
    {
        public NotificationMessageItem(string message, int type)
        {
            Message = message;
            Type = type;
        }

        public string Message { get; set; }
        public int Type { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
