using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// A sample document or resource file of a project test (its type is not shown).
    /// </summary>
    public class ResourceItem
    {
        public ResourceItem(string resource, EResourceType type)
        {
            Resource = resource;
        }

        public string Resource { get; set; }
    }
}
