/*
 * Holds a product's id, name and category, fixed at construction, and formats them for display.
 * The constructors differ only in which values default: Id to 0, or Category to an empty string.
 */
using RALBETO.Client.Models.BaseClasses;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  public class Product
  {
    public int Id { get; private set; }
    public string Name { get; private set; }
    public string Category { get; private set; }

    public Product(int productId, string productName, string categoryName)
    {
      Id = productId;
      Name = productName;
      Category = categoryName;
    }

    public Product(int productId, string productName)
    {
      Id = productId;
      Name = productName;
      Category = string.Empty;
    }

    public Product(string productName, string categoryName)
    {
    Id = 0;
      Name = productName;
      Category = categoryName;
    }

    public string CompoundName
    {
      // For Category "Tools" and Name "Hammer" this gives "Tools | Hammer"; with an empty category
      // the text starts with " | ".
      get { return string.Format("{0} | {1}", Category, Name); }
    }

    public override string ToString()
    {
      return string.Format("({0}). {1} {2}", Id, Category, Name);
    }


  }
}
