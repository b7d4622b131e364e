namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// The user and access code a selection control works for.
    /// </summary>
    public class GenericItem
    {
        public long UserId { get; set; }
        public long CodeId { get; set; }
    }
}
