namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// The outcome of a save or completion sent to the server.
    /// </summary>
    public class SyncMessageItem
    {
        public SyncMessageItem()
        {
        }

        public SyncMessageItem(string messageText, string submessageText, bool isSuccess)
        {
            MessageText = messageText;
            SubmessageText = submessageText;
            IsSuccess = isSuccess;
        }

        public string MessageText { get; set; }
        public string SubmessageText { get; set; }
        public bool IsSuccess { get; set; }
    }
}
