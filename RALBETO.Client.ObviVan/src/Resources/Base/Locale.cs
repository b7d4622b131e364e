/*
 * Holds a locale's Name and an RTL flag as plain settable properties.
 */
namespace RALBETO.Client.ObviVan.Resources.Base
{
    public class Locale
    {
        public string Name { get; set; }
        public bool RTL { get; set; }
    }
}
