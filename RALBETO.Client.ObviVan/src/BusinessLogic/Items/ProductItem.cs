using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// A product the tests of a code belong to; Mode tells whether it offers training, testing or
    /// both.
    /// </summary>
    public class ProductItem
    {
        public ProductItem(long productId, string product, string category, long version, ETestMode mode)
        {
            ProductId = productId;
            Product = product;
            Category = category;
            Version = version;
            Mode = mode;
        }

        public long ProductId { get; set; }
        public string Product { get; set; }
        public string Category { get; set; }
        public long Version { get; set; }
        public ETestMode Mode { get; set; }

        /// <summary>
        /// "Category | Product"; the placeholder without a category shows its name alone.
        /// </summary>
        public string CompoundName
        {
            get { return string.IsNullOrEmpty(Category) ? Product : string.Format("{0} | {1}", Category, Product); }
        }
    }
}
