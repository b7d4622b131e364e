namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// A user name row (bound by UsernameControl).
    /// </summary>
    public class UsernameItem
    {
    }
}
