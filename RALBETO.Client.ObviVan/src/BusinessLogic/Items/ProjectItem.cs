namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// A saved project row (bound by ProjectItemControl).
    /// </summary>
    public class ProjectItem
    {
    }
}
