using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// A sample document or resource file of a project test.
    /// </summary>
    public class ResourceItem
    {
        public ResourceItem(string resource, EResourceType type)
        {
            Resource = resource;
            Type = type;
        }

        public string Resource { get; set; }
        public EResourceType Type { get; set; }

        public override string ToString()
        {
            return Resource;
        }
    }
}
